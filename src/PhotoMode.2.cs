/*
 * Runs a photo mode opened from the pause menu. On opening it saves the time of day, sun light,
 * weather, fog, post-processing profile, field of view and pause-menu state; a floating panel,
 * built from copies of the game's settings-page parts, then changes them, and closing puts each
 * back. Open saves state and EnsurePanel builds the panel once. Each frame Update feeds keys and
 * the mouse through HandlePointer and Press into SetSlider and ApplySetting, and LateUpdate lays
 * the picture, sun and fog changes over what the game set that frame. The static members link the
 * mode to the pause menu, either a copied StartMenu button or Player Model's menu found by
 * reflection, and expose IsOpen and ClaimsPauseKey to other code. Initialize must run before
 * OpenFromMenu can do anything, because it sets the static instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using Object = UnityEngine.Object;

namespace FreeCameraAndCollision
{
    /// <summary>
    /// A higher order makes Unity run this component's Update and LateUpdate after scripts with a
    /// lower order, including all those at the default of 0. LateUpdate's writes to sun intensity
    /// and fog density therefore land after the game's own for the frame.
    /// </summary>
    [DefaultExecutionOrder(10001)]
    internal sealed class PhotoMode : MonoBehaviour
    {
        /// <summary>
        /// Looked up in BepInEx's Chainloader.PluginInfos; when the key is absent
        /// ConnectPlayerModel returns without touching anything.
        /// </summary>
        private const string PlayerModelGuid = "com.ixnenix.playermodel";
        /// <summary>
        /// Written into the Entry's Id field when the button is registered with Player Model's
        /// pause menu.
        /// </summary>
        private const string PlayerModelEntryId = "freecam_photomode";
        private const string GameMenuButtonName = "freecam photo mode button";
        /// <summary>
        /// Lower end of the field-of-view slider. The upper end comes from FieldOfViewMaximum and
        /// so depends on whether the free camera is on.
        /// </summary>
        private const float MinimumFieldOfView = 20f;
        /// <summary>
        /// Focus distance is mapped on a log scale, so the midpoint of the strip lands near 5.5 m:
        /// log10 0.1 is -1, log10 300 is about 2.48, and 10 to the power of their mean (0.74) is
        /// about 5.5.
        /// </summary>
        private const float MinimumFocusDistance = 0.1f;
        private const float MaximumFocusDistance = 300f;
        private const string Hint = "B: free camera, look with the right mouse button held\nHide UI: ESC shows the panel again. ESC: leave";
        /// <summary>
        /// Layout lengths are in panel space, where x grows to the right from the panel's left edge
        /// and y goes negative downward from its top. Rows are stacked by subtracting heights from
        /// a running y.
        /// </summary>
        private const float PanelWidth = 2.84f;
        private const float Padding = 0.14f;
        private const float RowHeight = 0.16f;
        private const float HeadingHeight = 0.2f;
        private const float ButtonRowHeight = 0.22f;
        private const float ButtonHeight = 0.15f;
        private const float Gap = 0.05f;
        private const float StripHeight = 0.13f;
        private const float BoxWidth = 0.15f;
        private const float BoxHeight = 0.13f;
        /// <summary>
        /// Labels are right-anchored at 1.3. The strip runs from 1.38 to 2.12 (StripLeft plus
        /// StripWidth), and values are right-anchored at 2.5, between the strip and the reset box.
        /// </summary>
        private const float LabelRight = 1.3f;
        private const float StripLeft = 1.38f;
        private const float StripWidth = 0.74f;
        private const float ValueRight = 2.5f;
        /// <summary>
        /// A reset box of BoxWidth 0.15 centred here spans 2.55 to 2.70, which ends exactly at
        /// PanelWidth minus Padding (2.84 - 0.14).
        /// </summary>
        private const float ResetCentre = 2.625f;
        private const float HintHeight = 0.26f;
        /// <summary>
        /// Plates sit at depth 0, text at -0.01 (nearer the UI camera) and the paper at 0.16
        /// (behind both), so text draws over plates and plates over paper.
        /// </summary>
        private const float PaperMargin = 0.08f;
        private const float PaperDepth = 0.16f;
        private const float TextDepth = -0.01f;
        private const float SmallText = 0.85f;
        /// <summary>
        /// Bars fill in twentieths; barTexts holds the 21 strings for 0 through 20 filled bars.
        /// </summary>
        private const int BarCount = 20;
        /// <summary>
        /// The panel sits 3 units in front of the UI camera. PlacePanel works out the visible half
        /// height at that distance.
        /// </summary>
        private const float PanelDistance = 3f;
        private const float PanelScale = 0.72f;
        /// <summary>
        /// The margin is a fraction of the visible half height, not of the pixel count, so it keeps
        /// its proportion at any resolution.
        /// </summary>
        private const float ScreenMargin = 0.04f;
        /// <summary>
        /// Multiplies the alpha of greyed labels, values, bars and reset arrows.
        /// </summary>
        private const float DimAlpha = 0.35f;
        // where the copy of the settings page's recover button goes
        private static readonly Vector3 GameMenuButtonPosition = new Vector3(2.30f, -1.03f, -0.13f);
        /// <summary>
        /// Emission colour of the paper's own material, so the paper is lit by this value rather
        /// than by the scene's light.
        /// </summary>
        private static readonly Color PaperEmission = new Color(0.85f, 0.85f, 0.85f, 1f);
        /// <summary>
        /// Private StartMenu members reached through Harmony's AccessTools; EnsureGameMenuButton,
        /// Open and Close read or invoke them on the menu instance.
        /// </summary>
        private static readonly FieldInfo SettingsUiField =
            AccessTools.Field(typeof(StartMenu), "settingsUI");
        private static readonly FieldInfo LogoField = AccessTools.Field(typeof(StartMenu), "logo");
        private static readonly MethodInfo EnableSettingsMenuMethod =
            AccessTools.Method(typeof(StartMenu), "EnableSettingsMenu");
        private static readonly MethodInfo DisableSettingsMenuMethod =
            AccessTools.Method(typeof(StartMenu), "DisableSettingsMenu");
        /// <summary>
        /// The weather's private blend value. It is saved on open, forced to 1 when a preset is
        /// picked, and written back by RestoreWeather.
        /// </summary>
        private static readonly FieldInfo WeatherLerpField =
            AccessTools.Field(typeof(Weather), "lerp");
        /// <summary>
        /// The weather's particle systems, switched to unscaled time while the mode is open. A
        /// field that resolves to null, or holds no ParticleSystem, is skipped in both Open and
        /// Close.
        /// </summary>
        private static readonly FieldInfo[] WeatherParticleFields =
        {
            AccessTools.Field(typeof(Weather), "upperClouds"),
            AccessTools.Field(typeof(Weather), "lowerClouds"),
            AccessTools.Field(typeof(Weather), "rain"),
            AccessTools.Field(typeof(Weather), "outerRain"),
            AccessTools.Field(typeof(Weather), "rainSplash"),
        };
        /// <summary>
        /// Index i is preset i + 1, so preset 0 is free to mean "the game's own weather". The
        /// plates are built in this order and PresetSet maps 1 to 4 onto the region's sets.
        /// </summary>
        private static readonly string[] WeatherNames = { "Clear", "Cloudy", "Rain", "Storm" };
        /// <summary>
        /// Starts at -1 so no frame count can match it before the first close.
        /// </summary>
        private static int closedFrame = -1;

        // Player Model's pause menu, read by reflection so its absence costs nothing
        private static MethodInfo playerModelMenuHide;
        /// <summary>
        /// Hide and Reopen are invoked with no arguments, ForceVisible with one bool, and Body is
        /// read as a static property by FindPlayerBody.
        /// </summary>
        private static MethodInfo playerModelMenuReopen;
        private static MethodInfo playerModelForceVisible;
        private static PropertyInfo playerModelBody;

        /// <summary>
        /// The component most recently given to Initialize; OpenFromMenu and the static panel
        /// queries go through it.
        /// </summary>
        private static PhotoMode instance;
        private FreeCameraController controller;
        private FreeCameraAndCollisionPlugin plugin;
        private StartMenu menu;
        private GameObject settingsUi;
        private GameObject logo;
        private MouseButtonPointer menuPointer;
        /// <summary>
        /// What Open found before it changed anything, so Close sets each piece back to how it was
        /// rather than to a fixed state.
        /// </summary>
        private bool settingsUiWasShown;
        private bool logoWasShown;
        private bool menuPointerWasEnabled;

        // the weather and time this mode changed, put back when it closes
        private Sun sun;
        private Light sunLight;
        private SunlightNightIntensity sunlightIntensity;
        private float savedGlobalTime;
        private float savedSunIntensity;
        /// <summary>
        /// Hours added to global time to get the local time the slider shows, kept between -12 and
        /// 12 by Open.
        /// </summary>
        private float localTimeOffset;

        private Weather weather;
        private WeatherSet savedWeatherTarget;
        private float savedWeatherLerp;
        private float savedDayFogMult;
        private float savedNightFogMult;
        /// <summary>
        /// Eight fog values in a fixed order: indexes 0 to 7 mean the same field in Open and in
        /// RestoreFogValues.
        /// </summary>
        private readonly float[] savedFog = new float[8];
        private ParticleSystem[] weatherParticles;
        private bool[] savedParticleUnscaled;
        /// <summary>
        /// Set by any change of time or weather preset and consumed once in LateUpdate, so the fog
        /// is recomputed at most once a frame.
        /// </summary>
        private bool weatherFogDirty;

        private PostProcessingBehaviour postProcessing;
        /// <summary>
        /// The game's profile is never written; photoProfile is a clone placed on the camera while
        /// open and destroyed on close.
        /// </summary>
        private PostProcessingProfile originalProfile;
        private PostProcessingProfile photoProfile;
        private float savedFieldOfView;

        private Camera uiCamera;
        /// <summary>
        /// Only meaningful while hudHidden is true; SetHudHidden fills it on hide and writes it
        /// back on show.
        /// </summary>
        private int savedUiCullingMask;
        private Renderer[] hudRenderers;
        private bool[] savedHudRendererStates;
        /// <summary>
        /// Tracks the HUD renderers and UI camera mask. uiHidden below also covers the panel and
        /// the cursor.
        /// </summary>
        private bool hudHidden;

        private bool uiHidden;
        private GameObject playerBody;
        private bool bodyHidden;
        /// <summary>
        /// Mirrors the last value sent to Player Model's ForceVisible, so the call is made only
        /// when it changes.
        /// </summary>
        private bool bodyForcedVisible;

        /// <summary>
        /// Each Setting with Set false means the player has not touched it: the panel shows the
        /// game's live value and the picture keeps the game's.
        /// </summary>
        private Setting time;
        private Setting fieldOfView;
        private Setting exposure;
        private Setting contrast;
        private Setting saturation;
        private Setting temperature;
        private Setting tint;
        private Setting bloomIntensity;
        private Setting bloomThreshold;
        private Setting vignetteIntensity;
        private Setting vignetteSmoothness;
        private Setting grainIntensity;
        private Setting grainSize;
        private Setting chromaticAberration;
        private Setting fogDensity;
        private Setting volumetricFog;
        /// <summary>
        /// 0 is the game's own weather; 1 to 4 are the presets in WeatherNames order.
        /// </summary>
        private int weatherPreset;
        private bool depthOfField;
        /// <summary>
        /// Plain values rather than Settings, since they have no reset arrow and only take effect
        /// with depthOfField on.
        /// </summary>
        private float focusDistance;
        private float aperture;
        private bool showGrid;

        private bool mouseOverPanel;
        private Transform panelRoot;
        private float panelHeight;
        /// <summary>
        /// The paper's rectangle in panel space; the pointer counts as over the panel only inside
        /// it.
        /// </summary>
        private Rect paperArea;
        private SliderRow[] sliderRows;
        private Renderer[] weatherPlates;
        private TextMesh depthOfFieldMark;
        private TextMesh hideBodyMark;
        private TextMesh gridMark;
        private TextMesh hideBodyLabel;
        private Renderer hideBodyPlate;
        private Material plateOn;
        private Material plateOff;
        private Color ink;
        private Color barColour;
        private Color plateInk;
        /// <summary>
        /// The row being dragged. It keeps following the mouse while the left button is held, even
        /// off the paper.
        /// </summary>
        private SliderRow dragged;
        /// <summary>
        /// Copies of what the panel last drew; -1 never matches a real value, so ShowPanel uses it
        /// to force a redraw.
        /// </summary>
        private int shownPreset;
        private int shownChecks;
        /// <summary>
        /// Screen size the panel was last placed for; UpdatePanel places it again when either
        /// changes.
        /// </summary>
        private int layoutWidth;
        private int layoutHeight;
        /// <summary>
        /// Hover rectangles in the order they were built; HandlePointer takes the first one that
        /// contains the point and can be pressed.
        /// </summary>
        private readonly List<Hit> hits = new List<Hit>();
        private readonly string[] barTexts = new string[BarCount + 1];
        /// <summary>
        /// Index into hits of the outlined part, or -1 for none.
        /// </summary>
        private int hovered = -1;

        /// <summary>
        /// Set only by Open and Close.
        /// </summary>
        internal static bool IsOpen { get; private set; }

        // set while open, and for the frame it closed on, so the key that closed it
        // cannot also unpause
        internal static bool ClaimsPauseKey
        {
            get { return IsOpen || closedFrame == Time.frameCount; }
        }

        // clicks still come ray-cast while the menu is hidden, so it must not swallow them
        internal static bool IsPanelShown
        {
            get { return IsOpen && instance != null && !instance.uiHidden; }
        }

        internal static bool IsMouseOverPanel
        {
            // The panel-shown check also covers a null instance, so instance is only read when it
            // exists.
            get { return IsPanelShown && instance.mouseOverPanel; }
        }

        // true once connected to Player Model's pause menu
        internal static bool UsesPlayerModelMenu
        {
            get { return playerModelMenuHide != null; }
        }

        /// <summary>
        /// Disabling the component while closed keeps Update, LateUpdate and OnGUI from running
        /// until Open enables it.
        /// </summary>
        internal void Initialize(FreeCameraController owner, FreeCameraAndCollisionPlugin ownerPlugin)
        {
            controller = owner;
            plugin = ownerPlugin;
            instance = this;
            if (!IsOpen)
            {
                enabled = false;
            }
        }

        // only ever called when the Player Model plugin is loaded or this returns at once
        internal static void ConnectPlayerModel(FreeCameraAndCollisionPlugin ownerPlugin)
        {
            // Chainloader, not Type.GetType: the guid is the plugin's real identity
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(PlayerModelGuid))
            {
                return;
            }
            // Everything up to Register is only looked up, so a missing piece returns before
            // Player Model's menu or its claim is touched.
            try
            {
                Type menuType = AccessTools.TypeByName("SailwindPlayerModel.ModPauseMenu");
                Type entryType = menuType != null ? menuType.GetNestedType("Entry") : null;
                FieldInfo claim = AccessTools.Field(
                    AccessTools.TypeByName("SailwindPlayerModel.PauseMenuPatches"),
                    "ExtraPauseKeyClaim");
                MethodInfo register = menuType != null ? AccessTools.Method(menuType, "Register") : null;
                MethodInfo hide = menuType != null ? AccessTools.Method(menuType, "Hide") : null;
                MethodInfo reopen = menuType != null ? AccessTools.Method(menuType, "Reopen") : null;
                if (entryType == null || claim == null || register == null
                    || hide == null || reopen == null)
                {
                    // the mod installed but its pause menu is not the one this was written
                    // against
                    ownerPlugin.LogInitializationError(
                        "Photo mode: Player Model's pause menu was not found; the Photo Mode button is not added.");
                    return;
                }

                // The Entry is filled field by field through reflection; OnClick is the static
                // OpenFromMenu, which does nothing until Initialize has run.
                object entry = Activator.CreateInstance(entryType);
                entryType.GetField("Id").SetValue(entry, PlayerModelEntryId);
                entryType.GetField("Order").SetValue(entry, 200);
                entryType.GetField("Label").SetValue(entry, (Func<string>)(() => "Photo Mode"));
                entryType.GetField("OnClick").SetValue(entry, (Action)OpenFromMenu);
                // Whatever claim was already installed is captured and chained, so photo mode adds
                // to it rather than replacing it.
                Func<bool> previousClaim = claim.GetValue(null) as Func<bool>;
                // the pause key stays ours while photo mode claims it, on top of any earlier claim
                claim.SetValue(null, (Func<bool>)(() => ClaimsPauseKey
                    || (previousClaim != null && previousClaim())));
                register.Invoke(null, new object[] { entry });
                // The hide and reopen methods are kept only after Register succeeds, so
                // UsesPlayerModelMenu turns true only for a registered button.
                playerModelMenuHide = hide;
                playerModelMenuReopen = reopen;
                // Optional: when PlayerModel, ForceVisible or Body is not found, the field stays
                // null, and the body controls are greyed or skipped instead of failing.
                Type playerModel = AccessTools.TypeByName("SailwindPlayerModel.PlayerModel");
                playerModelForceVisible = playerModel != null
                    ? AccessTools.Method(playerModel, "ForceVisible")
                    : null;
                playerModelBody = playerModel != null
                    ? AccessTools.Property(playerModel, "Body")
                    : null;
            }
            catch (Exception exception)
            {
                // a half-made connection is not used: without the flag nothing hides or
                // reopens Player Model's menu
                playerModelMenuHide = null;
                ownerPlugin.LogInitializationError(
                    "Photo mode: could not connect to Player Model's pause menu: "
                    + exception.GetBaseException().Message);
            }
        }

        // copies the settings page's recover button once, as the photo mode button
        internal static void EnsureGameMenuButton(StartMenu startMenu)
        {
            // The null-conditional covers a missing settingsUI field. Without the page or its
            // recover button no copy is made.
            GameObject settings = SettingsUiField?.GetValue(startMenu) as GameObject;
            Transform recover = settings != null ? settings.transform.Find("button recover") : null;
            // The name check makes repeat calls add the button only once per settings page.
            if (recover == null || recover.parent.Find(GameMenuButtonName) != null)
            {
                return;
            }
            Transform button = Object.Instantiate(recover.gameObject, recover.parent).transform;
            // Object.Instantiate appends "(Clone)" no matter what it was handed
            button.name = GameMenuButtonName;
            button.localPosition = GameMenuButtonPosition;
            button.localRotation = recover.localRotation;
            button.localScale = recover.localScale;
            button.gameObject.SetActive(true);
            foreach (TextMesh label in button.GetComponentsInChildren<TextMesh>(true))
            {
                label.text = "Photo Mode";
            }
        }

        /// <summary>
        /// Matches by the parent's name, so it only recognises buttons that sit under the copy made
        /// by EnsureGameMenuButton.
        /// </summary>
        internal static bool IsGameMenuButton(StartMenuButton button)
            => button.transform.parent is Transform parent && parent.name == GameMenuButtonName;

        /// <summary>
        /// Entry point for both menus' buttons; a second click while open is ignored.
        /// </summary>
        internal static void OpenFromMenu()
        {
            if (instance != null && !IsOpen)
            {
                instance.Open();
            }
        }

        /// <summary>
        /// Saves every piece of state it is about to change before changing any of it, so Close can
        /// undo each step.
        /// </summary>
        private void Open()
        {
            Camera unityCamera = controller.UnityCamera;
            menu = menu != null ? menu : FindObjectOfType<StartMenu>();
            // Nothing has been saved or changed yet, so returning here leaves nothing to undo.
            if (!GameState.playing || GameState.currentlyLoading || !GameState.inCursorMenu
                || GameState.currentShipyard != null || menu == null || unityCamera == null
                || Sun.sun == null || Weather.instance == null)
            {
                return;
            }

            // settingsUi and uiCamera must be read before EnsurePanel, which needs both the first
            // time it runs.
            settingsUi = SettingsUiField.GetValue(menu) as GameObject;
            Transform centerEye = controller.CenterEye;
            Transform uiCameraTransform = centerEye != null ? centerEye.Find("UI camera") : null;
            uiCamera = uiCameraTransform != null ? uiCameraTransform.GetComponent<Camera>() : null;
            // When building fails, the menus are still untouched and the mode stays closed.
            if (!EnsurePanel())
            {
                return;
            }

            logo = LogoField.GetValue(menu) as GameObject;
            if (playerModelMenuHide != null)
            {
                // this menu came from inside that one; it reopens when we close
                playerModelMenuHide.Invoke(null, null);
            }
            // Only a page that was actually showing is disabled here and re-enabled by Close.
            settingsUiWasShown = settingsUi != null && settingsUi.activeSelf;
            if (settingsUiWasShown)
            {
                DisableSettingsMenuMethod.Invoke(menu, null);
            }
            logoWasShown = logo != null && logo.activeSelf;
            if (logoWasShown)
            {
                logo.SetActive(false);
            }
            // The menu's pointer is turned off while the panel does its own pointing, and Close
            // restores its earlier enabled state.
            menuPointer = menu.GetComponent<MouseButtonPointer>();
            menuPointerWasEnabled = menuPointer != null && menuPointer.enabled;
            if (menuPointer != null)
            {
                menuPointer.enabled = false;
            }

            sun = Sun.sun;
            sunLight = sun.GetComponent<Light>();
            sunlightIntensity = sun.GetComponent<SunlightNightIntensity>();
            savedGlobalTime = sun.globalTime;
            savedSunIntensity = sunLight != null ? sunLight.intensity : 0f;
            // local time is global time plus the region's offset, kept within half a day
            localTimeOffset = Mathf.DeltaAngle(0f, (sun.localTime - sun.globalTime) * 15f) / 15f;

            weather = Weather.instance;
            savedWeatherTarget = weather.targetWeatherSet;
            // Unboxed directly, so it expects the field to hold a float.
            savedWeatherLerp = (float)WeatherLerpField.GetValue(weather);
            VolufogManager fog = VolufogManager.instance;
            if (fog != null)
            {
                savedFog[0] = fog.sunColorMult;
                savedFog[1] = fog.dayDensity;
                savedFog[2] = fog.daySaturaion;
                savedFog[3] = fog.dayMie;
                savedFog[4] = fog.moonColorMult;
                savedFog[5] = fog.nightDensity;
                savedFog[6] = fog.nightSaturation;
                savedFog[7] = fog.nightMie;
                savedDayFogMult = fog.dayDensityMult;
                savedNightFogMult = fog.nightDensityMult;
            }
            // Arrays are sized to the field list, so index i in both arrays always refers to the
            // same weather field.
            weatherParticles = new ParticleSystem[WeatherParticleFields.Length];
            savedParticleUnscaled = new bool[WeatherParticleFields.Length];
            for (int i = 0; i < WeatherParticleFields.Length; i++)
            {
                ParticleSystem particles = WeatherParticleFields[i]?.GetValue(weather) as ParticleSystem;
                weatherParticles[i] = particles;
                if (particles != null)
                {
                    // keeps the weather moving while the game is paused
                    ParticleSystem.MainModule main = particles.main;
                    savedParticleUnscaled[i] = main.useUnscaledTime;
                    main.useUnscaledTime = true;
                }
            }

            postProcessing = unityCamera.GetComponent<PostProcessingBehaviour>();
            originalProfile = postProcessing != null ? postProcessing.profile : null;
            if (originalProfile != null)
            {
                // The clone carries the game's settings; ApplyPicture rewrites it each frame from
                // the untouched original.
                photoProfile = Instantiate(originalProfile);
                postProcessing.profile = photoProfile;
            }
            // Saved before any slider can change it. Close writes it back, and it is the
            // field-of-view limit while the free camera is off.
            savedFieldOfView = unityCamera.fieldOfView;

            // Null unless Player Model exposes a body; the hide-body row greys out in that case.
            playerBody = FindPlayerBody();

            // Controls are reset before the panel is shown, so the first refresh draws every
            // slider at the game's live value.
            ResetControls();
            uiHidden = false;
            IsOpen = true;
            enabled = true;
            ShowPanel();
        }

        /// <summary>
        /// showMenu is false when there is no menu to return to (a death, a load or quitting). The
        /// logo and the pause pages then stay as they are.
        /// </summary>
        private void Close(bool showMenu)
        {
            if (!IsOpen)
            {
                return;
            }

            FreeCameraController.ExitActiveCamera();
            IsOpen = false;
            // the key pressed to close must not also unpause this frame
            closedFrame = Time.frameCount;
            // With the panel off, the UI unhidden and the HUD restored, ESC handling starts from a
            // clean state on the next open.
            HidePanel();
            uiHidden = false;
            SetHudHidden(false);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SetBodyForcedVisible(false);
            // A body hidden by the panel is shown again before the flag clears.
            if (bodyHidden && playerBody != null)
            {
                playerBody.SetActive(true);
            }
            bodyHidden = false;

            // The original profile goes back before the clone is destroyed, so the camera never
            // points at a destroyed profile.
            if (postProcessing != null && originalProfile != null)
            {
                postProcessing.profile = originalProfile;
            }
            if (photoProfile != null)
            {
                Destroy(photoProfile);
                photoProfile = null;
            }
            if (controller.UnityCamera != null)
            {
                controller.UnityCamera.fieldOfView = savedFieldOfView;
            }

            // hands the time of day, light and weather back to the game
            sun.globalTime = savedGlobalTime;
            if (sunLight != null)
            {
                sunLight.intensity = savedSunIntensity;
            }
            RestoreWeather();
            // Uses the arrays from Open, which are indexed alike, to return each particle system
            // to its own earlier time mode.
            for (int i = 0; i < weatherParticles.Length; i++)
            {
                if (weatherParticles[i] != null)
                {
                    ParticleSystem.MainModule main = weatherParticles[i].main;
                    main.useUnscaledTime = savedParticleUnscaled[i];
                }
            }
            VolufogManager fog = VolufogManager.instance;
            if (fog != null)
            {
                // The volumetric multipliers are restored here because RestoreWeather only puts
                // back the eight base fog values.
                fog.dayDensityMult = savedDayFogMult;
                fog.nightDensityMult = savedNightFogMult;
            }

            if (menuPointer != null)
            {
                menuPointer.enabled = menuPointerWasEnabled;
            }
            // Player Model's menu is reopened in preference to the game's settings page when that
            // connection exists.
            if (showMenu)
            {
                if (logoWasShown && logo != null)
                {
                    logo.SetActive(true);
                }
                if (playerModelMenuReopen != null)
                {
                    playerModelMenuReopen.Invoke(null, null);
                }
                else if (settingsUiWasShown)
                {
                    EnableSettingsMenuMethod.Invoke(menu, null);
                }
            }
            // Disabling last stops Update and LateUpdate until the next Open.
            enabled = false;
        }

        /// <summary>
        /// Runs before the game's frame work finishes (after lower execution orders), reading keys,
        /// then the pointer when the panel is shown.
        /// </summary>
        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }
            // Leaving the cursor menu by any other route closes the mode at once.
            if (!GameState.playing || !GameState.inCursorMenu)
            {
                // left without ESC (death, a save loading), so there is
                // no menu to hand back to
                Close(false);
                return;
            }

            // ESC, F10 or the controller's button leaves; with the UI hidden the first
            // press only shows the panel again
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F10)
                || Input.GetKeyDown(KeyCode.JoystickButton6))
            {
                // When the UI is hidden the press only brings the panel back; a second press is
                // needed to leave.
                if (uiHidden)
                {
                    SetUiHidden(false);
                }
                else
                {
                    Close(true);
                }
                return;
            }

            if (!uiHidden)
            {
                UpdatePanel();
            }
        }

        /// <summary>
        /// Sets the sun, then the weather fog, then the picture, then the fog density, each over
        /// what the game wrote earlier this frame. It does nothing while closed.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsOpen)
            {
                return;
            }
            // with the clock held, the sun's light is set here: off below its night height,
            // dimmed as the camera goes down under water
            if (time.Set && sunLight != null && sunlightIntensity != null)
            {
                // For example, with the camera at y = -13, InverseLerp(-25, -1, y) gives 0.5, so
                // the sun is at half its day intensity; from y = -1 up it is full, and at or below
                // -25 it is off.
                sunLight.intensity = sun.dummySun.position.y < sun.nightLightOffHeight
                    ? 0f
                    : sunlightIntensity.dayIntensity
                        * Mathf.InverseLerp(-25f, -1f, controller.CenterEye.position.y);
            }
            // Fog is recomputed after time or weather changed, and at most once a frame however
            // many changes came in.
            if (weatherFogDirty)
            {
                weatherFogDirty = false;
                ApplyWeatherFog();
            }
            ApplyPicture();
            if (fogDensity.Set)
            {
                // scales the fog the game set for this frame
                RenderSettings.fogDensity *= fogDensity.Value;
            }
            // The body is forced visible only while the free camera is on and the boat camera is
            // not, and is released otherwise.
            SetBodyForcedVisible(FreeCameraController.IsFreeCameraOn && !BoatCamera.on);
        }

        /// <summary>
        /// Quitting with the mode open hands the game's state back first; when closed, Close
        /// returns at once.
        /// </summary>
        private void OnApplicationQuit()
        {
            Close(false);
        }

        private void SetLocalTime(float localTime)
        {
            // Converts local hours back to global. With a 3-hour offset, local 01:00 gives
            // Repeat(-2, 24), which is global 22:00.
            sun.globalTime = Mathf.Repeat(localTime - localTimeOffset, 24f);
            weatherFogDirty = true;
        }

        /// <summary>
        /// Puts back both the clock and the light intensity, since LateUpdate stops writing the
        /// light once time is unset.
        /// </summary>
        private void ResetTime()
        {
            sun.globalTime = savedGlobalTime;
            if (sunLight != null)
            {
                sunLight.intensity = savedSunIntensity;
            }
            weatherFogDirty = true;
        }

        /// <summary>
        /// Preset 0 restores the saved weather target, blend and fog. Any other preset jumps
        /// straight to the region's set by forcing the blend to 1.
        /// </summary>
        private void SetWeatherPreset(int preset)
        {
            weatherPreset = preset;
            if (preset == 0)
            {
                RestoreWeather();
            }
            else
            {
                weather.targetWeatherSet = PresetSet(preset);
                WeatherLerpField.SetValue(weather, 1f);
            }
            weatherFogDirty = true;
        }

        /// <summary>
        /// Reads the current region's sets. Preset 4, and any number outside 1 to 3, gives storm.
        /// </summary>
        private WeatherSet PresetSet(int preset)
        {
            Region region = weather.currentRegion;
            switch (preset)
            {
                case 1: return region.clearWeather;
                case 2: return region.cloudyWeather;
                case 3: return region.rainWeather;
                default: return region.stormWeather;
            }
        }

        /// <summary>
        /// Same mapping as PresetSet, but for the region's volumetric fog sets.
        /// </summary>
        private VolufogSet PresetFog(int preset)
        {
            Region region = weather.currentRegion;
            switch (preset)
            {
                case 1: return region.clearVolufog;
                case 2: return region.cloudyVolufog;
                case 3: return region.rainVolufog;
                default: return region.stormVolufog;
            }
        }

        /// <summary>
        /// A chosen preset applies its region fog. With the clock held and the game's weather, the
        /// storm fog is applied again for the new time. Otherwise the saved fog values go back.
        /// </summary>
        private void ApplyWeatherFog()
        {
            VolufogManager fog = VolufogManager.instance;
            if (fog == null)
            {
                return;
            }
            if (weatherPreset != 0)
            {
                fog.ApplySet(PresetFog(weatherPreset));
            }
            else if (time.Set && WeatherStorms.instance != null)
            {
                WeatherStorms.instance.ApplyStorm();
            }
            else
            {
                RestoreFogValues(fog);
            }
        }

        /// <summary>
        /// Used by both preset 0 and Close, so the two give the same result.
        /// </summary>
        private void RestoreWeather()
        {
            weather.targetWeatherSet = savedWeatherTarget;
            WeatherLerpField.SetValue(weather, savedWeatherLerp);
            if (VolufogManager.instance != null)
            {
                RestoreFogValues(VolufogManager.instance);
            }
        }

        private void RestoreFogValues(VolufogManager fog)
        {
            fog.sunColorMult = savedFog[0];
            fog.dayDensity = savedFog[1];
            fog.daySaturaion = savedFog[2];
            fog.dayMie = savedFog[3];
            fog.moonColorMult = savedFog[4];
            fog.nightDensity = savedFog[5];
            fog.nightSaturation = savedFog[6];
            fog.nightMie = savedFog[7];
        }

        // rebuilt from the original profile every frame, so only the panel's values are laid on top
        private void ApplyPicture()
        {
            if (photoProfile == null || originalProfile == null)
            {
                return;
            }

            ColorGradingModel.Settings grading = originalProfile.colorGrading.settings;
            // Exposure is added to the game's post exposure; the other grading values replace the
            // game's. A slider at +1 on a game value of 0.5 gives 1.5.
            grading.basic.postExposure += exposure.Set ? exposure.Value : 0f;
            grading.basic.contrast = contrast.Set ? contrast.Value : grading.basic.contrast;
            grading.basic.saturation = saturation.Set ? saturation.Value : grading.basic.saturation;
            grading.basic.temperature = temperature.Set ? temperature.Value : grading.basic.temperature;
            grading.basic.tint = tint.Set ? tint.Value : grading.basic.tint;
            photoProfile.colorGrading.enabled = originalProfile.colorGrading.enabled;
            photoProfile.colorGrading.settings = grading;

            BloomModel.Settings bloom = originalProfile.bloom.settings;
            bloom.bloom.intensity = bloomIntensity.Set ? bloomIntensity.Value : bloom.bloom.intensity;
            bloom.bloom.threshold = bloomThreshold.Set ? bloomThreshold.Value : bloom.bloom.threshold;
            // An effect the game had off is switched on once its main slider is set, so the change
            // becomes visible.
            photoProfile.bloom.enabled = originalProfile.bloom.enabled || bloomIntensity.Set;
            photoProfile.bloom.settings = bloom;

            VignetteModel.Settings vignette = originalProfile.vignette.settings;
            vignette.intensity = vignetteIntensity.Set ? vignetteIntensity.Value : vignette.intensity;
            vignette.smoothness = vignetteSmoothness.Set ? vignetteSmoothness.Value : vignette.smoothness;
            photoProfile.vignette.enabled = originalProfile.vignette.enabled || vignetteIntensity.Set;
            photoProfile.vignette.settings = vignette;

            GrainModel.Settings grain = originalProfile.grain.settings;
            grain.intensity = grainIntensity.Set ? grainIntensity.Value : grain.intensity;
            grain.size = grainSize.Set ? grainSize.Value : grain.size;
            photoProfile.grain.enabled = originalProfile.grain.enabled || grainIntensity.Set;
            photoProfile.grain.settings = grain;

            DepthOfFieldModel.Settings depth = originalProfile.depthOfField.settings;
            // With depth of field off, the game's own settings are copied through unchanged,
            // including its enabled state.
            if (depthOfField)
            {
                depth.focusDistance = focusDistance;
                depth.aperture = aperture;
                depth.useCameraFov = true;
                depth.kernelSize = DepthOfFieldModel.KernelSize.Large;
            }
            photoProfile.depthOfField.enabled = originalProfile.depthOfField.enabled || depthOfField;
            photoProfile.depthOfField.settings = depth;

            ChromaticAberrationModel.Settings chroma = originalProfile.chromaticAberration.settings;
            chroma.intensity = chromaticAberration.Set ? chromaticAberration.Value : chroma.intensity;
            photoProfile.chromaticAberration.enabled =
                originalProfile.chromaticAberration.enabled || chromaticAberration.Set;
            photoProfile.chromaticAberration.settings = chroma;
        }

        /// <summary>
        /// The factor scales the values saved on open rather than the current ones, so repeated
        /// drags never compound; 2 doubles both day and night density.
        /// </summary>
        private void SetVolumetricFog(float factor)
        {
            VolufogManager fog = VolufogManager.instance;
            if (fog != null)
            {
                fog.dayDensityMult = savedDayFogMult * factor;
                fog.nightDensityMult = savedNightFogMult * factor;
            }
        }

        /// <summary>
        /// With the free camera on, the zoom goes through the controller's SetZoom; otherwise the
        /// Unity camera's field of view is written directly.
        /// </summary>
        private void SetFieldOfView(float fieldOfView)
        {
            if (FreeCameraController.IsFreeCameraOn)
            {
                controller.SetZoom(fieldOfView);
            }
            else if (controller.UnityCamera != null)
            {
                controller.UnityCamera.fieldOfView = fieldOfView;
            }
        }

        /// <summary>
        /// Hiding also locks and hides the cursor, which returns on show.
        /// </summary>
        private void SetUiHidden(bool hidden)
        {
            uiHidden = hidden;
            SetHudHidden(hidden);
            Cursor.lockState = hidden ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !hidden;
        }

        // the UI camera and the game's own widgets go dark together, and come back as they were
        private void SetHudHidden(bool hidden)
        {
            // Repeat calls with the same value do nothing, so the saved mask and renderer states
            // are never overwritten by already-hidden values.
            if (hidden == hudHidden)
            {
                return;
            }
            hudHidden = hidden;
            if (hidden)
            {
                if (uiCamera != null)
                {
                    savedUiCullingMask = uiCamera.cullingMask;
                    uiCamera.cullingMask = 0;
                }

                // Collected fresh on each hide, since the HUD objects can change between hides.
                hudRenderers = CollectHudRenderers();
                savedHudRendererStates = new bool[hudRenderers.Length];
                for (int i = 0; i < hudRenderers.Length; i++)
                {
                    savedHudRendererStates[i] = hudRenderers[i].enabled;
                    hudRenderers[i].enabled = false;
                }
            }
            else
            {
                if (uiCamera != null)
                {
                    uiCamera.cullingMask = savedUiCullingMask;
                }
                // The null check skips renderers destroyed while hidden; the rest get back the
                // exact enabled state saved.
                for (int i = 0; i < hudRenderers.Length; i++)
                {
                    if (hudRenderers[i] != null)
                    {
                        hudRenderers[i].enabled = savedHudRendererStates[i];
                    }
                }
                hudRenderers = null;
                savedHudRendererStates = null;
            }
        }

        // the crosshair, look hints, money notice and buy prompt
        private static Renderer[] CollectHudRenderers()
        {
            // Missing roots stay null in the array and are skipped below; children are gathered
            // including inactive ones.
            GameObject[] roots =
            {
                Refs.mouseCrosshair,
                GameObject.Find("look UI"),
                MoneyNotification.instance != null
                    ? MoneyNotification.instance.gameObject : null,
                BuyItemUI.instance != null ? BuyItemUI.instance.gameObject : null,
            };
            List<Renderer> renderers = new List<Renderer>();
            for (int i = 0; i < roots.Length; i++)
            {
                if (roots[i] != null)
                {
                    renderers.AddRange(roots[i].GetComponentsInChildren<Renderer>(true));
                }
            }
            return renderers.ToArray();
        }

        /// <summary>
        /// Reads the static Body property, then that object's Instance property. If either step is
        /// missing it returns null.
        /// </summary>
        private static GameObject FindPlayerBody()
        {
            object model = playerModelBody?.GetValue(null, null);
            PropertyInfo instanceProperty = model != null
                ? AccessTools.Property(model.GetType(), "Instance")
                : null;
            return instanceProperty != null ? instanceProperty.GetValue(model, null) as GameObject : null;
        }

        /// <summary>
        /// Records the flag even without a body, so Close and ResetAll can see it.
        /// </summary>
        private void SetBodyHidden(bool hidden)
        {
            bodyHidden = hidden;
            if (playerBody != null)
            {
                playerBody.SetActive(!hidden);
            }
        }

        // local body visibility belongs to effective camera ownership, never the persistent toggle
        private void SetBodyForcedVisible(bool visible)
        {
            // Without ForceVisible from Player Model this does nothing and the flag stays false.
            if (visible == bodyForcedVisible || playerModelForceVisible == null)
            {
                return;
            }
            bodyForcedVisible = visible;
            playerModelForceVisible.Invoke(null, new object[] { visible });
        }

        /// <summary>
        /// Also serves as the reset target: ResetAll and an unset field-of-view slider both set the
        /// camera to this value.
        /// </summary>
        private float FieldOfViewMaximum
        {
            get
            {
                return FreeCameraController.IsFreeCameraOn
                    ? controller.MaximumZoom : savedFieldOfView;
            }
        }

        // the values the panel would carry if Reset All had just been pressed
        private void ResetControls()
        {
            // Setting is a struct, so this chain gives every field its own default copy, with Set
            // false and Value 0.
            time = exposure = contrast = saturation = temperature = tint
                = bloomIntensity = bloomThreshold = vignetteIntensity = vignetteSmoothness
                = grainIntensity = grainSize = chromaticAberration = fogDensity
                = volumetricFog = fieldOfView = new Setting();
            weatherPreset = 0;
            depthOfField = false;
            // Defaults for depth of field: focus at 10 m, aperture f/5.6.
            focusDistance = 10f;
            aperture = 5.6f;
            showGrid = false;
        }

        /// <summary>
        /// Undoes each live change first (time, weather, volumetric fog, field of view, body), then
        /// clears the values, so nothing keeps an effect the panel no longer shows.
        /// </summary>
        private void ResetAll()
        {
            if (time.Set)
            {
                ResetTime();
            }
            if (weatherPreset != 0)
            {
                SetWeatherPreset(0);
            }
            SetVolumetricFog(1f);
            SetFieldOfView(FieldOfViewMaximum);
            if (bodyHidden)
            {
                SetBodyHidden(false);
            }
            ResetControls();
        }

        // built once, the first time the page opens, copied from settingsUI so every
        // arrow and plate is the game's own geometry; a missing part is logged
        private bool EnsurePanel()
        {
            // Built once; later opens reuse the same objects and only place and refresh them.
            if (panelRoot != null)
            {
                return true;
            }
            // AutosaveUI supplies the on and off plate materials, so building waits until it
            // exists.
            if (uiCamera == null || settingsUi == null || AutosaveUI.instance == null)
            {
                return false;
            }

            Transform page = settingsUi.transform;
            // Paths are relative to the settings page; every one must resolve, or the check below
            // stops the build.
            PanelParts parts = new PanelParts
            {
                Page = page,
                Paper = page.Find("bg"),
                Plate = page.Find("switch"),
                PlateText = page.Find("switch/text (1)"),
                Mark = page.Find("chekbox (5)/text"),
                Label = page.Find("text (3)"),
                Heading = page.Find("text (2)"),
                Value = page.Find("text fov"),
                Strip = page.Find("slider fov"),
                Bars = page.Find("slider fov/text volume"),
                Arrow = page.Find("button back/text (1)"),
            };
            GPButtonSliderVolume slider = parts.Strip != null
                ? parts.Strip.GetComponent<GPButtonSliderVolume>()
                : null;
            if (parts.Paper == null || parts.Plate == null || parts.PlateText == null
                || parts.Mark == null || parts.Label == null || parts.Heading == null
                || parts.Value == null || slider == null || parts.Bars == null || parts.Arrow == null
                || AutosaveUI.instance.onMaterial == null || AutosaveUI.instance.offMaterial == null)
            {
                plugin.LogInitializationError(
                    "Photo mode: a part of the game's settings page it copies is missing.");
                return false;
            }
            // The mark's height above its parent box in page space, so a copied mark can sit at
            // the same height above a new box.
            parts.MarkOffset = page.InverseTransformPoint(parts.Mark.position).y
                - page.InverseTransformPoint(parts.Mark.parent.position).y;
            // The distance in page space from the slider strip's left edge to where its bars text
            // starts, later stretched along with the strip.
            parts.BarsInset = page.InverseTransformPoint(parts.Bars.position).x
                - (page.InverseTransformPoint(parts.Strip.position).x
                    - PageScale(parts, parts.Strip).x * 0.5f);

            plateOn = AutosaveUI.instance.onMaterial;
            plateOff = AutosaveUI.instance.offMaterial;
            ink = parts.Label.GetComponent<TextMesh>().color;
            barColour = parts.Bars.GetComponent<TextMesh>().color;
            plateInk = parts.PlateText.GetComponent<TextMesh>().color;
            // Falls back to a bar glyph of its own when the game's slider has none.
            string bar = string.IsNullOrEmpty(slider.bar) ? "▋" : slider.bar;
            // Each string adds one bar to the previous one, so barTexts[n] holds n bars; index 0
            // is empty.
            for (int filled = 0; filled <= BarCount; filled++)
            {
                barTexts[filled] = filled == 0 ? string.Empty : barTexts[filled - 1] + bar;
            }

            // The root stays inactive while the panel is built, and takes the page's layer so the
            // UI camera draws it.
            GameObject root = new GameObject("freecam photo panel");
            root.SetActive(false);
            root.layer = page.gameObject.layer;
            panelRoot = root.transform;
            panelRoot.SetParent(uiCamera.transform, false);

            hits.Clear();
            // y starts at the centre of the first button row and moves down as each row is added.
            float y = -Padding - ButtonRowHeight * 0.5f;

            // Each of the two buttons gets half the inner width less one gap: (2.84 - 0.28 - 0.05)
            // / 2 = 1.255.
            float halfWidth = (PanelWidth - 2f * Padding - Gap) * 0.5f;
            AddButton(parts, Part.HideUi, "Hide UI", Padding + halfWidth * 0.5f, y, halfWidth);
            AddButton(parts, Part.Leave, "Leave", PanelWidth - Padding - halfWidth * 0.5f, y, halfWidth);
            y -= ButtonRowHeight * 0.5f;

            List<SliderRow> rows = new List<SliderRow>();
            AddHeading(parts, "SCENE", ref y);
            rows.Add(AddSlider(parts, SliderId.Time, "time of day", rows.Count, ref y));
            y -= ButtonRowHeight * 0.5f;
            int presets = WeatherNames.Length;
            // Four plates share the inner width with three gaps, so each is (2.84 - 0.28 - 0.15) /
            // 4 = 0.6025 wide.
            float presetWidth = (PanelWidth - 2f * Padding - (presets - 1) * Gap) / presets;
            weatherPlates = new Renderer[presets];
            for (int i = 0; i < presets; i++)
            {
                weatherPlates[i] = AddButton(parts, Part.Weather, WeatherNames[i],
                    Padding + presetWidth * 0.5f + i * (presetWidth + Gap), y, presetWidth, i + 1);
            }
            y -= ButtonRowHeight * 0.5f;

            AddHeading(parts, "CAMERA", ref y);
            rows.Add(AddSlider(parts, SliderId.FieldOfView, "field of view", rows.Count, ref y));

            // The depth-of-field label and box are not kept; only its mark is updated.
            depthOfFieldMark = AddCheckbox(parts, Part.DepthOfField, "depth of field", ref y,
                out _, out _);
            rows.Add(AddSlider(parts, SliderId.FocusDistance, "focus distance", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Aperture, "aperture", rows.Count, ref y));

            AddHeading(parts, "PICTURE", ref y);
            rows.Add(AddSlider(parts, SliderId.Exposure, "exposure", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Contrast, "contrast", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Saturation, "saturation", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Temperature, "temperature", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Tint, "tint", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.BloomIntensity, "bloom", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.BloomThreshold, "bloom threshold", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Vignette, "vignette", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.VignetteSoftness, "vignette softness", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.FilmGrain, "film grain", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.GrainSize, "grain size", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.ChromaticAberration, "chromatic aberration", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.Fog, "fog", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.VolumetricFog, "volumetric fog", rows.Count, ref y));
            // Rows are passed rows.Count as their index, which equals their position here, so a
            // hit's Index finds its row in sliderRows.
            sliderRows = rows.ToArray();

            AddHeading(parts, "EXTRAS", ref y);
            hideBodyMark = AddCheckbox(parts, Part.HideBody, "hide the player's body", ref y,
                out hideBodyLabel, out hideBodyPlate);
            gridMark = AddCheckbox(parts, Part.Grid, "framing grid", ref y,
                out _, out _);
            y -= ButtonRowHeight * 0.5f;
            // Reset All reuses the half width of the top buttons, centred.
            AddButton(parts, Part.ResetAll, "Reset All", PanelWidth * 0.5f, y, halfWidth);
            y -= ButtonRowHeight * 0.5f + Gap;
            AddText(parts, parts.Label, "hint", Hint, PanelWidth * 0.5f, y,
                TextAnchor.UpperCenter, SmallText).alignment = TextAlignment.Center;
            y -= HintHeight + Padding;

            // y has walked below every row, so its negation is the full height from the panel's
            // top to the last padding.
            panelHeight = -y;
            AddPaper(parts);
            return true;
        }

        // copying across a changed parent, so the part keeps its own size and orientation
        // rather than whatever its ancestors happen to scale by
        private static Vector3 PageScale(PanelParts parts, Transform part)
        {
            Vector3 page = parts.Page.lossyScale;
            Vector3 own = part.lossyScale;
            return new Vector3(own.x / page.x, own.y / page.y, own.z / page.z);
        }

        /// <summary>
        /// Copies one settings-page part onto the panel at (x, y, z) in panel space, strips its
        /// children, pointer buttons and colliders, and turns off its outline.
        /// </summary>
        private GameObject Copy(PanelParts parts, Transform source, string name,
            float x, float y, float z)
        {
            GameObject copy = Instantiate(source.gameObject, panelRoot);
            copy.name = name;
            Transform copied = copy.transform;
            for (int i = copied.childCount - 1; i >= 0; i--)
            {
                // only the part itself is wanted, not its children
                DestroyImmediate(copied.GetChild(i).gameObject);
            }
            foreach (GoPointerButton pointer in copy.GetComponents<GoPointerButton>())
            {
                // the game's pointer buttons would still answer the mouse
                DestroyImmediate(pointer);
            }
            foreach (Collider collider in copy.GetComponents<Collider>())
            {
                DestroyImmediate(collider);
            }
            cakeslice.Outline outline = copy.GetComponent<cakeslice.Outline>();
            if (outline != null)
            {
                outline.enabled = false;
            }

            // Rotation is taken relative to the page, so the part keeps its orientation on the
            // panel.
            copied.localRotation = Quaternion.Inverse(parts.Page.rotation) * source.rotation;
            copied.localScale = PageScale(parts, source);
            copied.localPosition = new Vector3(x, y, z);
            copy.SetActive(true);
            return copy;
        }

        private TextMesh AddText(PanelParts parts, Transform source, string name,
            string text, float x, float y, TextAnchor anchor, float size = 1f)
        {
            TextMesh mesh = Copy(parts, source, name, x, y, TextDepth).GetComponent<TextMesh>();
            mesh.anchor = anchor;
            mesh.text = text;
            // Scales the copied text mesh relative to its source size; SmallText and the 0.8 used
            // for arrows shrink it.
            mesh.transform.localScale *= size;
            return mesh;
        }

        // sized straight to the given width and height
        private Renderer AddPlate(PanelParts parts, Transform source, string name,
            float x, float y, float width, float height)
        {
            GameObject copy = Copy(parts, source, name, x, y, 0f);
            Vector3 scale = copy.transform.localScale;
            copy.transform.localScale = new Vector3(width, height, scale.z);
            return copy.GetComponent<Renderer>();
        }

        // an outline marks the hovered part
        private void AddHit(Part part, int index, float x, float y, float width, float height,
            Renderer plate)
        {
            cakeslice.Outline outline = plate.GetComponent<cakeslice.Outline>();
            if (outline == null)
            {
                outline = plate.gameObject.AddComponent<cakeslice.Outline>();
                outline.enabled = false;
            }
            hits.Add(new Hit
            {
                Area = new Rect(x - width * 0.5f, y - height * 0.5f, width, height),
                Part = part,
                Index = index,
                Outline = outline,
            });
        }

        /// <summary>
        /// index is 0 for plain buttons and 1 to 4 for weather plates, which Press passes on as the
        /// preset.
        /// </summary>
        private Renderer AddButton(PanelParts parts, Part part, string text, float x, float y, float width,
            int index = 0)
        {
            Renderer plate = AddPlate(parts, parts.Plate, (part == Part.Weather ? "weather " : "button ") + text, x, y, width, ButtonHeight);
            plate.sharedMaterial = plateOn;
            AddText(parts, parts.PlateText, "text " + text, text, x, y, TextAnchor.MiddleCenter);
            AddHit(part, index, x, y, width, ButtonHeight, plate);
            return plate;
        }

        /// <summary>
        /// Takes a full heading height off y, centred on the text.
        /// </summary>
        private void AddHeading(PanelParts parts, string text, ref float y)
        {
            y -= HeadingHeight * 0.5f;
            AddText(parts, parts.Heading, "heading " + text, text,
                PanelWidth * 0.5f, y, TextAnchor.MiddleCenter);
            y -= HeadingHeight * 0.5f;
        }

        // a plate with a printed "X" as its mark, the label right-aligned before it
        private TextMesh AddCheckbox(PanelParts parts, Part part, string label,
            ref float y, out TextMesh labelText, out Renderer box)
        {
            y -= RowHeight * 0.5f;
            labelText = AddText(parts, parts.Label, "label " + label, label,
                LabelRight, y, TextAnchor.MiddleRight);
            // The box sits at the start of the slider column, so it lines up with the strips above
            // and below.
            float x = StripLeft + BoxWidth * 0.5f;
            box = AddPlate(parts, parts.Plate, "checkbox " + label, x, y, BoxWidth, BoxHeight);
            box.sharedMaterial = plateOn;
            // The mark starts empty; RefreshPanel writes "X" when the option is on.
            TextMesh mark = AddText(parts, parts.Mark, "mark " + label, "",
                x, y + parts.MarkOffset, TextAnchor.MiddleCenter);
            AddHit(part, 0, x, y, BoxWidth, BoxHeight, box);
            y -= RowHeight * 0.5f;
            return mark;
        }

        // the value sits right of the strip, clear of the reset arrow
        private SliderRow AddSlider(PanelParts parts, SliderId id, string label, int index, ref float y)
        {
            y -= RowHeight * 0.5f;
            SliderRow row = new SliderRow { Id = id };
            row.Label = AddText(parts, parts.Label, "label " + label, label,
                LabelRight, y, TextAnchor.MiddleRight);
            float x = StripLeft + StripWidth * 0.5f;
            Renderer plate = AddPlate(parts, parts.Strip, "slider " + label, x, y, StripWidth, StripHeight);
            // How much the strip was stretched from its page width; the bars' inset and width are
            // stretched by the same factor so they stay inside the strip.
            float stretch = StripWidth / PageScale(parts, parts.Strip).x;
            row.BarsLeft = StripLeft + parts.BarsInset * stretch;
            row.BarsWidth = StripWidth - 2f * parts.BarsInset * stretch;
            row.Bars = AddText(parts, parts.Bars, "bars " + label, "",
                row.BarsLeft, y, TextAnchor.MiddleLeft);
            Vector3 barScale = row.Bars.transform.localScale;
            row.Bars.transform.localScale = new Vector3(barScale.x * stretch, barScale.y, barScale.z);
            row.Value = AddText(parts, parts.Value, "value " + label, "",
                ValueRight, y, TextAnchor.MiddleRight);
            AddHit(Part.Slider, index, x, y, StripWidth, RowHeight, plate);
            // Focus distance and aperture have no Setting to clear, so they get no reset box.
            if (id != SliderId.FocusDistance && id != SliderId.Aperture)
            {
                row.ResetPlate = AddPlate(parts, parts.Plate, "reset " + label,
                    ResetCentre, y, BoxWidth, BoxHeight);
                row.ResetArrow = AddText(parts, parts.Arrow, "arrow " + label, "↩",
                    ResetCentre, y, TextAnchor.MiddleCenter, 0.8f);
                AddHit(Part.Reset, index, ResetCentre, y, BoxWidth, BoxHeight, row.ResetPlate);
            }
            y -= RowHeight * 0.5f;
            return row;
        }

        private void AddPaper(PanelParts parts)
        {
            // The paper extends PaperMargin past the panel's edges on every side.
            float width = PanelWidth + 2f * PaperMargin;
            float height = panelHeight + 2f * PaperMargin;
            // panel space is left-to-right x, downwards y from the panel's top-left corner
            paperArea = new Rect(-PaperMargin, -panelHeight - PaperMargin, width, height);

            GameObject copy = Copy(parts, parts.Paper, "paper", 0f, 0f, 0f);
            Bounds bounds = copy.GetComponent<MeshFilter>().sharedMesh.bounds;
            Transform paperTransform = copy.transform;
            Vector3 scale = paperTransform.localScale;
            // Scaling by width and height over the mesh's bounds makes the mesh cover exactly that
            // area, whatever its unit size.
            paperTransform.localScale = new Vector3(width / bounds.size.x, height / bounds.size.y, scale.z);
            Vector3 centre = new Vector3(PanelWidth * 0.5f, -panelHeight * 0.5f, PaperDepth);
            // bounds.center is in the mesh's own unscaled local space
            paperTransform.localPosition = centre - paperTransform.localRotation
                * Vector3.Scale(bounds.center, paperTransform.localScale);

            // its own material, lit from within so the scene's light does not change it
            Renderer renderer = copy.GetComponent<Renderer>();
            Material material = new Material(renderer.sharedMaterial);
            material.name = "freecam photo panel paper";
            material.SetTexture("_EmissionMap", material.mainTexture);
            material.SetColor("_EmissionColor", PaperEmission);
            material.EnableKeyword("_EMISSION");
            material.color = Color.black;
            renderer.sharedMaterial = material;
        }

        /// <summary>
        /// Places the panel, then marks every cached value as unknown so RefreshPanel redraws all
        /// rows, plates and marks.
        /// </summary>
        private void ShowPanel()
        {
            panelRoot.gameObject.SetActive(true);
            PlacePanel();
            // NaN never equals any float, so the first refresh always rewrites each value and bar.
            for (int i = 0; i < sliderRows.Length; i++)
            {
                sliderRows[i].ShownValue = float.NaN;  // forces the first refresh
                sliderRows[i].ShownFraction = float.NaN;
                sliderRows[i].State = -1;
            }
            shownPreset = -1;
            shownChecks = -1;
            RefreshPanel();
        }

        /// <summary>
        /// Clearing hover, drag and the over-panel flag keeps a hidden panel from holding an
        /// outline or a drag.
        /// </summary>
        private void HidePanel()
        {
            SetHovered(-1);
            dragged = null;
            mouseOverPanel = false;
            if (panelRoot != null)
            {
                panelRoot.gameObject.SetActive(false);
            }
        }

        // pinned to the bottom right corner, shrunk when it would not fit the screen's height
        private void PlacePanel()
        {
            // For example, with a 60 degree UI camera the half height at distance 3 is tan 30
            // times 3, about 1.73. The scale is the smaller of PanelScale and what fits the
            // paper's height between the margins. The paper's right and bottom edges then sit one
            // inset from the view's edges.
            layoutWidth = Screen.width;
            layoutHeight = Screen.height;
            float halfHeight = Mathf.Tan(uiCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * PanelDistance;
            float halfWidth = halfHeight * uiCamera.aspect;
            float inset = halfHeight * ScreenMargin;
            // Converts from the UI camera's space to the page's own scale, so PanelScale is
            // measured against the game's settings page.
            float pageScale = settingsUi.transform.lossyScale.x / uiCamera.transform.lossyScale.x;
            float paperHeight = panelHeight + 2f * PaperMargin;
            float scale = pageScale * Mathf.Min(PanelScale,
                (2f * halfHeight - 2f * inset) / (pageScale * paperHeight));
            panelRoot.localScale = new Vector3(scale, scale, scale);
            panelRoot.localRotation = Quaternion.identity;
            panelRoot.localPosition = new Vector3(
                halfWidth - inset - (PanelWidth + PaperMargin) * scale,
                -halfHeight + inset + (panelHeight + PaperMargin) * scale,
                PanelDistance);
        }

        /// <summary>
        /// Placement is recomputed only when the screen size has changed since the last layout.
        /// </summary>
        private void UpdatePanel()
        {
            if (Screen.width != layoutWidth || Screen.height != layoutHeight)
            {
                PlacePanel();
            }

            // A click with the right button held counts as looking around, not as a press.
            HandlePointer(Input.mousePosition,
                Input.GetMouseButtonDown(0) && !Input.GetMouseButton(1),
                Input.GetMouseButton(0));
            // Checked again because Press may have hidden the panel or closed the mode during this
            // frame.
            if (IsPanelShown)
            {
                RefreshPanel();
            }
        }

        // a ray from the UI camera that lands on the panel's plane, in panel space, the
        // frame its hover rectangles are written in
        private void HandlePointer(Vector2 screenPosition, bool pressed, bool held)
        {
            Ray ray = uiCamera.ScreenPointToRay(screenPosition);
            Plane plane = new Plane(panelRoot.forward, panelRoot.position);
            bool struck = plane.Raycast(ray, out float distance);
            Vector2 point = struck ? (Vector2)panelRoot.InverseTransformPoint(ray.GetPoint(distance))
                : Vector2.zero;

            // A drag that is still held keeps setting the value and skips hover; one that was let
            // go or left the plane ends here.
            if (dragged != null)
            {
                if (held && struck)
                {
                    SetSlider(dragged.Id, FromFraction(dragged.Id,
                        (point.x - dragged.BarsLeft) / dragged.BarsWidth));
                    return;
                }
                dragged = null;
            }

            // Hover and presses count only inside the paper, even though the ray may strike the
            // plane elsewhere.
            mouseOverPanel = struck && paperArea.Contains(point);
            int hit = -1;
            if (mouseOverPanel)
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    if (hits[i].Area.Contains(point) && CanPress(hits[i]))
                    {
                        hit = i;
                        break;
                    }
                }
            }
            SetHovered(hit);

            // A press plays the click sound, then acts on the hovered part with the point where it
            // landed.
            if (pressed && hit >= 0)
            {
                if (UISoundPlayer.instance != null)
                {
                    UISoundPlayer.instance.PlayUIClickSound();
                }
                Press(hits[hit], point);
            }
        }

        // a greyed slider and a blank reset do not answer
        private bool CanPress(Hit hit)
        {
            switch (hit.Part)
            {
                case Part.HideBody: return playerBody != null;
                case Part.Slider: return RowEnabled(sliderRows[hit.Index].Id);
                // A reset answers only when its slider has been set.
                case Part.Reset: return SettingOf(sliderRows[hit.Index].Id).Set;
                default: return true;
            }
        }

        private void Press(Hit hit, Vector2 point)
        {
            switch (hit.Part)
            {
                case Part.HideUi:
                    // drops the hover outline before the panel goes
                    SetHovered(-1);
                    SetUiHidden(true);
                    break;
                case Part.Leave: Close(true); break;
                // Clicking the plate of the active preset turns the preset off and restores the
                // saved weather.
                case Part.Weather: SetWeatherPreset(hit.Index == weatherPreset ? 0 : hit.Index); break;
                case Part.DepthOfField: depthOfField = !depthOfField; break;
                case Part.HideBody: SetBodyHidden(!bodyHidden); break;
                case Part.Grid: showGrid = !showGrid; break;
                case Part.ResetAll: ResetAll(); break;
                case Part.Slider:
                    // Pressing a strip both starts the drag and sets the value at once, so a click
                    // without moving also sets it.
                    dragged = sliderRows[hit.Index];
                    SetSlider(dragged.Id, FromFraction(dragged.Id,
                        (point.x - dragged.BarsLeft) / dragged.BarsWidth));
                    break;
                case Part.Reset: ResetSlider(sliderRows[hit.Index].Id); break;
            }
        }

        /// <summary>
        /// Turns the old outline off and the new one on, and plays the highlight sound only when
        /// the hovered part changes.
        /// </summary>
        private void SetHovered(int index)
        {
            if (index == hovered)
            {
                return;
            }
            // The bounds check covers an index left over from before hits was rebuilt.
            if (hovered >= 0 && hovered < hits.Count)
            {
                hits[hovered].Outline.enabled = false;
            }
            hovered = index;
            if (index < 0)
            {
                return;
            }
            hits[index].Outline.color = 1;
            hits[index].Outline.enabled = true;
            if (UISoundPlayer.instance != null)
            {
                UISoundPlayer.instance.PlayUISound(UISounds.HighlightItemEnter, 0.6f, 1f);
            }
        }

        /// <summary>
        /// Writes text, colours and materials only where the value differs from the cached one, so
        /// an idle frame changes nothing.
        /// </summary>
        private void RefreshPanel()
        {
            for (int i = 0; i < sliderRows.Length; i++)
            {
                SliderRow row = sliderRows[i];
                float value = ShownValue(row.Id);
                float fraction = Fraction(row.Id, value);
                if (value != row.ShownValue)
                {
                    row.ShownValue = value;
                    row.Value.text = Format(row.Id, value);
                }
                if (fraction != row.ShownFraction)
                {
                    row.ShownFraction = fraction;
                    // Rounds to the nearest bar: a fraction of 0.5 gives barTexts[10], and 0.48
                    // gives 10 as well.
                    row.Bars.text = barTexts[Mathf.RoundToInt(fraction * BarCount)];
                }
                bool on = RowEnabled(row.Id);
                bool set = row.ResetPlate != null && SettingOf(row.Id).Set;
                // Bit 1 means the row is active and bit 2 means its reset is live, so a change to
                // either one restyles the row.
                int state = (on ? 1 : 0) | (set ? 2 : 0);
                if (state != row.State)
                {
                    row.State = state;
                    // greyed rather than struck out: still legible, plainly a hint
                    row.Label.color = Faded(ink, on);
                    row.Value.color = Faded(ink, on);
                    row.Bars.color = Faded(barColour, on);
                    if (row.ResetPlate != null)
                    {
                        row.ResetPlate.sharedMaterial = set ? plateOn : plateOff;
                        row.ResetArrow.color = Faded(plateInk, set);
                    }
                }
            }
            if (weatherPreset != shownPreset)
            {
                shownPreset = weatherPreset;
                for (int i = 0; i < weatherPlates.Length; i++)
                {
                    weatherPlates[i].sharedMaterial = i + 1 == weatherPreset ? plateOn : plateOff;
                }
            }
            // Bits for depth of field, hidden body, grid and body present; a change in any one
            // redraws all three marks.
            int checks = (depthOfField ? 1 : 0) | (bodyHidden ? 2 : 0) | (showGrid ? 4 : 0)
                | (playerBody != null ? 8 : 0);
            if (checks != shownChecks)
            {
                shownChecks = checks;
                depthOfFieldMark.text = depthOfField ? "X" : string.Empty;
                hideBodyMark.text = bodyHidden ? "X" : string.Empty;
                gridMark.text = showGrid ? "X" : string.Empty;
                // without a body to hide the row is greyed
                hideBodyLabel.color = Faded(ink, playerBody != null);
                hideBodyPlate.sharedMaterial = playerBody != null ? plateOn : plateOff;
            }
        }

        /// <summary>
        /// Keeps the colour and multiplies only its alpha; for example, 1 becomes 0.35.
        /// </summary>
        private static Color Faded(Color colour, bool full)
            => full ? colour : new Color(colour.r, colour.g, colour.b, colour.a * DimAlpha);

        // focus distance and aperture only matter with depth of field on
        private bool RowEnabled(SliderId id)
            => depthOfField || (id != SliderId.FocusDistance && id != SliderId.Aperture);

        /// <summary>
        /// Returns the field itself, so writing through the reference changes the panel's value.
        /// Focus distance and aperture fall to the default and reach time, so callers handle them
        /// before this is called.
        /// </summary>
        private ref Setting SettingOf(SliderId id)
        {
            switch (id)
            {
                case SliderId.FieldOfView: return ref fieldOfView;
                case SliderId.Exposure: return ref exposure;
                case SliderId.Contrast: return ref contrast;
                case SliderId.Saturation: return ref saturation;
                case SliderId.Temperature: return ref temperature;
                case SliderId.Tint: return ref tint;
                case SliderId.BloomIntensity: return ref bloomIntensity;
                case SliderId.BloomThreshold: return ref bloomThreshold;
                case SliderId.Vignette: return ref vignetteIntensity;
                case SliderId.VignetteSoftness: return ref vignetteSmoothness;
                case SliderId.FilmGrain: return ref grainIntensity;
                case SliderId.GrainSize: return ref grainSize;
                case SliderId.ChromaticAberration: return ref chromaticAberration;
                case SliderId.Fog: return ref fogDensity;
                case SliderId.VolumetricFog: return ref volumetricFog;
                default: return ref time;
            }
        }

        // what the slider shows: the panel's value, or the game's while unset
        private float ShownValue(SliderId id)
        {
            if (id == SliderId.FocusDistance)
            {
                return focusDistance;
            }
            if (id == SliderId.Aperture)
            {
                return aperture;
            }
            ref Setting setting = ref SettingOf(id);
            return setting.Set ? setting.Value : GameValue(id);
        }

        // the live game value, so a slider the player has not touched starts where
        // the game is
        private float GameValue(SliderId id)
        {
            switch (id)
            {
                case SliderId.Time:
                    // local hours
                    return Mathf.Repeat(sun.localTime, 24f);
                case SliderId.FieldOfView:
                    return controller.UnityCamera != null
                        ? controller.UnityCamera.fieldOfView : savedFieldOfView;
                case SliderId.Exposure: return 0f;
                case SliderId.Fog:
                case SliderId.VolumetricFog:
                    return 1f;
            }
            // the rest read the game's own profile
            if (originalProfile == null)
            {
                return 0f;
            }
            switch (id)
            {
                case SliderId.Contrast: return originalProfile.colorGrading.settings.basic.contrast;
                case SliderId.Saturation: return originalProfile.colorGrading.settings.basic.saturation;
                case SliderId.Temperature: return originalProfile.colorGrading.settings.basic.temperature;
                case SliderId.Tint: return originalProfile.colorGrading.settings.basic.tint;
                case SliderId.BloomIntensity: return originalProfile.bloom.settings.bloom.intensity;
                case SliderId.BloomThreshold: return originalProfile.bloom.settings.bloom.threshold;
                case SliderId.Vignette: return originalProfile.vignette.settings.intensity;
                case SliderId.VignetteSoftness: return originalProfile.vignette.settings.smoothness;
                case SliderId.FilmGrain: return originalProfile.grain.settings.intensity;
                case SliderId.GrainSize: return originalProfile.grain.settings.size;
                default: return originalProfile.chromaticAberration.settings.intensity;
            }
        }

        /// <summary>
        /// minimum starts at 0 and only the cases that need another value change it.
        /// </summary>
        private void Range(SliderId id, out float minimum, out float maximum)
        {
            minimum = 0f;
            switch (id)
            {
                case SliderId.Time: maximum = 24f; return;
                case SliderId.FieldOfView:
                    minimum = MinimumFieldOfView;
                    maximum = FieldOfViewMaximum;
                    return;
                case SliderId.FocusDistance:
                    minimum = MinimumFocusDistance;
                    maximum = MaximumFocusDistance;
                    return;
                case SliderId.Aperture:
                    minimum = 1.4f;
                    maximum = 22f;
                    return;
                case SliderId.Exposure: minimum = -2f; maximum = 2f; return;
                case SliderId.Temperature:
                case SliderId.Tint: minimum = -100f; maximum = 100f; return;
                case SliderId.BloomIntensity:
                case SliderId.Fog:
                case SliderId.VolumetricFog: maximum = 3f; return;
                case SliderId.Contrast:
                case SliderId.Saturation:
                case SliderId.BloomThreshold: maximum = 2f; return;
                case SliderId.VignetteSoftness:
                    minimum = 0.01f;
                    maximum = 1f;
                    return;
                case SliderId.GrainSize: minimum = 0.3f; maximum = 3f; return;
                default: maximum = 1f; return;  // vignette, grain, aberration
            }
        }

        /// <summary>
        /// For the worked case of 10 m, log10 gives 1; (1 - (-1)) / (2.48 - (-1)) is about 0.575 of
        /// the strip. Values under the minimum are raised to it before the log.
        /// </summary>
        private float Fraction(SliderId id, float value)
        {
            Range(id, out float minimum, out float maximum);
            if (id == SliderId.FocusDistance)
            {
                // geometric: each step is the same factor, not the same distance
                return Mathf.InverseLerp(Mathf.Log10(minimum), Mathf.Log10(maximum),
                    Mathf.Log10(Mathf.Max(value, minimum)));
            }
            return Mathf.InverseLerp(minimum, maximum, value);
        }

        /// <summary>
        /// The inverse of Fraction. The fraction is clamped to 0 to 1 first, so the result always
        /// stays inside the slider's range.
        /// </summary>
        private float FromFraction(SliderId id, float fraction)
        {
            Range(id, out float minimum, out float maximum);
            fraction = Mathf.Clamp01(fraction);
            if (id == SliderId.FocusDistance)
            {
                return Mathf.Pow(10f, Mathf.Lerp(Mathf.Log10(minimum), Mathf.Log10(maximum), fraction));
            }
            return Mathf.Lerp(minimum, maximum, fraction);
        }

        /// <summary>
        /// Focus and aperture are stored and read each frame by ApplyPicture. The others mark their
        /// Setting as set and push the changes that act on the game straight away.
        /// </summary>
        private void SetSlider(SliderId id, float value)
        {
            if (id == SliderId.FocusDistance)
            {
                focusDistance = value;
                return;
            }
            if (id == SliderId.Aperture)
            {
                aperture = value;
                return;
            }
            ref Setting setting = ref SettingOf(id);
            setting.Set = true;
            setting.Value = value;
            ApplySetting(id, setting);
        }

        /// <summary>
        /// Replacing the Setting with a default clears both Set and Value; ApplySetting then
        /// returns time, field of view or volumetric fog to the game's values.
        /// </summary>
        private void ResetSlider(SliderId id)
        {
            ref Setting setting = ref SettingOf(id);
            setting = new Setting();
            ApplySetting(id, setting);
        }

        // only the settings that change the game directly rather than the picture
        private void ApplySetting(SliderId id, Setting setting)
        {
            switch (id)
            {
                case SliderId.Time:
                    if (setting.Set) { SetLocalTime(setting.Value); } else { ResetTime(); }
                    break;
                case SliderId.FieldOfView:
                    SetFieldOfView(setting.Set ? setting.Value : FieldOfViewMaximum);
                    break;
                case SliderId.VolumetricFog:
                    SetVolumetricFog(setting.Set ? setting.Value : 1f);
                    break;
            }
        }

        /// <summary>
        /// Picks each slider's number format; for example, a focus distance of 4.25 shows as "4.3
        /// m", and 42 shows as "42 m".
        /// </summary>
        private static string Format(SliderId id, float value)
        {
            switch (id)
            {
                case SliderId.Time: return FormatTime(value);
                case SliderId.FieldOfView: return value.ToString("0");
                case SliderId.FocusDistance: return value.ToString(value < 10f ? "0.0" : "0") + " m";
                case SliderId.Aperture: return "f/" + value.ToString("0.0");
                // The three sections give the sign: 0.5 shows "+0.5", -0.5 shows "-0.5" and 0
                // shows "0.0".
                case SliderId.Exposure: return value.ToString("+0.0;-0.0;0.0");
                case SliderId.Temperature:
                case SliderId.Tint: return value.ToString("0");
                case SliderId.Contrast:
                case SliderId.Saturation: return value.ToString("0.00");
                case SliderId.Fog:
                case SliderId.VolumetricFog: return "x" + value.ToString("0.00");
                default: return value.ToString("0.00");
            }
        }

        /// <summary>
        /// Converts hours to whole minutes after wrapping to a day: 13.75 gives 825 minutes and
        /// "13:45", and 24 wraps to "00:00".
        /// </summary>
        private static string FormatTime(float hours)
        {
            int minute = Mathf.FloorToInt(Mathf.Repeat(hours, 24f) * 60f);
            return (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00");
        }

        // rule-of-thirds lines, at least one pixel thick, one more per 1080 lines of screen
        private void OnGUI()
        {
            // Draws only in the repaint pass, and only while the panel itself is shown.
            if (!showGrid || !IsPanelShown || Event.current.type != EventType.Repaint)
            {
                return;
            }
            float width = Screen.width;
            float height = Screen.height;
            // The line is 1 pixel thick at 1080 or 1440 lines (1.33 rounds to 1) and 2 at 2160.
            float thickness = Mathf.Max(1f, Mathf.Round(height / 1080f));
            Color previous = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.45f);
            for (int i = 1; i < 3; i++)
            {
                GUI.DrawTexture(new Rect(width * i / 3f, 0f, thickness, height), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(0f, height * i / 3f, width, thickness), Texture2D.whiteTexture);
            }
            GUI.color = previous;
        }

        /// <summary>
        /// A class rather than a struct, so dragged and the array share one instance and the cached
        /// values written during refresh persist.
        /// </summary>
        private sealed class SliderRow
        {
            public SliderId Id;
            public TextMesh Label;
            public TextMesh Bars;
            public TextMesh Value;
            public Renderer ResetPlate;
            public TextMesh ResetArrow;
            public float BarsLeft;
            public float BarsWidth;
            public float ShownValue;
            public float ShownFraction;
            public int State;
        }

        /// <summary>
        /// The settings-page parts EnsurePanel copies from, plus two offsets measured from them
        /// once.
        /// </summary>
        private sealed class PanelParts
        {
            public Transform Page;
            public Transform Paper;
            public Transform Plate;
            public Transform PlateText;
            public Transform Mark;
            public Transform Label;
            public Transform Heading;
            public Transform Value;
            public Transform Strip;
            public Transform Bars;
            public Transform Arrow;
            public float MarkOffset;
            public float BarsInset;
        }

        /// <summary>
        /// Area is in panel space. Index is a slider row for sliders and resets, and a preset for
        /// weather plates.
        /// </summary>
        private struct Hit
        {
            public Rect Area;
            public Part Part;
            public int Index;
            public cakeslice.Outline Outline;
        }

        private enum Part
        {
            HideUi,
            Leave,
            Weather,
            DepthOfField,
            HideBody,
            Grid,
            ResetAll,
            Slider,
            Reset,
        }

        /// <summary>
        /// Set false means the panel has not touched this value.
        /// </summary>
        private struct Setting
        {
            public bool Set;
            public float Value;
        }

        /// <summary>
        /// Time is also SettingOf's default, and the last default in Range covers Vignette,
        /// FilmGrain and ChromaticAberration.
        /// </summary>
        private enum SliderId
        {
            Time,
            FieldOfView,
            FocusDistance,
            Aperture,
            Exposure,
            Contrast,
            Saturation,
            Temperature,
            Tint,
            BloomIntensity,
            BloomThreshold,
            Vignette,
            VignetteSoftness,
            FilmGrain,
            GrainSize,
            ChromaticAberration,
            Fog,
            VolumetricFog,
        }
    }
}
