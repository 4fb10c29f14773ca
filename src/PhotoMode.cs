/*
 * Runs a photo mode that takes over from the pause menu and puts the game back exactly as it found
 * it. Open records what it will change: the sun's time and light, the weather target and blend,
 * fog values, each particle system's time mode, the post-processing profile, the field of view and
 * the menu's visibility. Close writes each of these back, so everything done while open is
 * temporary. While open, Update reads the mouse against a panel built once from copies of the
 * game's settings page, and Press sends each click to a setter. Some setters act at once; others
 * set flags and Setting values that LateUpdate applies after the game's own updates each frame. A
 * summoned storm is one of the game's storms moved into view and fed to its weather code, and two
 * static hooks around depth of field swap in a depth texture with the sea drawn into it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using cakeslice;
using Crest;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;

namespace FreeCameraAndCollision
{
    /// <summary>
    /// A high execution order runs this component's Update and LateUpdate after scripts with a
    /// lower order, so the sun intensity, fog density and picture settings written in LateUpdate
    /// hold over the game's own writes for that frame.
    /// </summary>
    [DefaultExecutionOrder(10001)]
    internal sealed class PhotoMode : MonoBehaviour
    {
        /// <summary>
        /// The plugin GUID looked up in the chainloader; the other mod is reached only by
        /// reflection through the type and member names in ConnectPlayerModel.
        /// </summary>
        private const string PlayerModelGuid = "com.modmaker.playermodel";
        /// <summary>
        /// The Id given to this mod's entry in the other mod's pause menu.
        /// </summary>
        private const string PlayerModelEntryId = "freecam_photomode";
        /// <summary>
        /// The name of the copied settings-page button, used both to skip copying it a second time
        /// and to recognise it in IsGameMenuButton.
        /// </summary>
        private const string GameMenuButtonName = "freecam photo mode button";
        /// <summary>
        /// Private members of the game's menu and weather types, resolved once through Harmony's
        /// AccessTools. Open and the storm code expect them to resolve; only some uses guard them
        /// with a null-conditional call.
        /// </summary>
        private static readonly FieldInfo SettingsUiField = AccessTools.Field(typeof(StartMenu), "settingsUI");
        private static readonly FieldInfo LogoField = AccessTools.Field(typeof(StartMenu), "logo");
        private static readonly MethodInfo EnableSettingsMenuMethod = AccessTools.Method(typeof(StartMenu), "EnableSettingsMenu");
        private static readonly MethodInfo DisableSettingsMenuMethod = AccessTools.Method(typeof(StartMenu), "DisableSettingsMenu");
        /// <summary>
        /// Weather's blend amount: forced to 1 for a preset or a summoned storm, and saved at
        /// opening so RestoreWeather can put it back.
        /// </summary>
        private static readonly FieldInfo WeatherLerpField = AccessTools.Field(typeof(Weather), "lerp");
        // The storm state, found on Weather Storms.
        private static readonly FieldInfo StormsField = AccessTools.Field(typeof(WeatherStorms), "storms");
        /// <summary>
        /// The current storm and blended set are written and read so that the game's own ApplyStorm
        /// works with the summoned storm and its result can become the weather target.
        /// </summary>
        private static readonly FieldInfo CurrentStormField = AccessTools.Field(typeof(WeatherStorms), "currentStorm");
        private static readonly FieldInfo BlendedSetField = AccessTools.Field(typeof(WeatherStorms), "blendedSet");
        /// <summary>
        /// The transform WeatherStorms measures storm distance from; StormDistanceOrigin falls back
        /// to the centre eye when it is missing.
        /// </summary>
        private static readonly FieldInfo StormPlayerField = AccessTools.Field(typeof(WeatherStorms), "player");
        /// <summary>
        /// The storm's bottom cloud system, whose emission is forced on while the storm is summoned
        /// and whose particle count decides whether the clouds are filled at once.
        /// </summary>
        private static readonly FieldInfo BottomParticlesField = AccessTools.Field(typeof(WanderingStorm), "bottomParticles");
        /// <summary>
        /// Invoked only from Strike, so the storm's lightning fires only on request.
        /// </summary>
        private static readonly MethodInfo LightningStrikeMethod = AccessTools.Method(typeof(WanderingStormLightning), "LightningStrike");
        /// <summary>
        /// Pinned by HoldBolts so the flash stays at the same point of its curve.
        /// </summary>
        private static readonly FieldInfo LightTimerField = AccessTools.Field(typeof(WanderingStormLightning), "lightTimer");
        /// <summary>
        /// Set to float.MaxValue while a storm is summoned so it never strikes by itself; the boxed
        /// original is restored in ReleaseStorm.
        /// </summary>
        private static readonly FieldInfo CooldownField = AccessTools.Field(typeof(WanderingStormLightning), "lightningCooldown");
        /// <summary>
        /// The skybox exposure scaled by the flash sky multiplier.
        /// </summary>
        private static readonly int ExposureId = Shader.PropertyToID("_Exposure");
        /// <summary>
        /// The global depth texture swapped for a private copy while depth of field renders.
        /// </summary>
        private static readonly int CameraDepthTextureId = Shader.PropertyToID("_CameraDepthTexture");
        /// <summary>
        /// This ID and the next are set on depthReader so it reads depth unscaled and unoffset.
        /// </summary>
        private static readonly int DepthTextureScaleId = Shader.PropertyToID("_CameraDepthTexture_ST");
        private static readonly int DepthScaleId = Shader.PropertyToID("_DepthScale");
        // The particle systems Weather keeps, which run on unscaled time while
        // the panel is open.
        private static readonly FieldInfo[] WeatherParticleFields =
        {
            AccessTools.Field(typeof(Weather), "upperClouds"),
            AccessTools.Field(typeof(Weather), "lowerClouds"),
            AccessTools.Field(typeof(Weather), "rain"),
            AccessTools.Field(typeof(Weather), "outerRain"),
            AccessTools.Field(typeof(Weather), "rainSplash"),
        };
        /// <summary>
        /// The preset buttons in order; button i is preset i + 1, matching the numbers in PresetSet
        /// and PresetFog, and preset 0 means none is lit.
        /// </summary>
        private static readonly string[] WeatherNames = { "Clear", "Cloudy", "Rain", "Storm" };
        /// <summary>
        /// Local position on the settings page; rotation and scale are copied from the recover
        /// button.
        /// </summary>
        private static readonly Vector3 GameMenuButtonPosition = new Vector3(2.3f, -1.03f, -0.13f);
        /// <summary>
        /// The emission colour the panel's paper shows, used with a black base colour so scene
        /// lighting doesn't change it.
        /// </summary>
        private static readonly Color PaperEmission = new Color(0.85f, 0.85f, 0.85f, 1f);
        /// <summary>
        /// The one live component, set in Initialize; the static entry points and render hooks
        /// reach the instance through it.
        /// </summary>
        private static PhotoMode instance;
        /// <summary>
        /// The frame count of the last Close, compared in ClaimsPauseKey.
        /// </summary>
        private static int closedFrame = -1;

        /// <summary>
        /// The free camera controller supplies the cameras, the centre eye, zoom and its own on/off
        /// state.
        /// </summary>
        private FreeCameraController controller;
        private FreeCameraAndCollisionPlugin plugin;
        private StartMenu menu;
        private GameObject settingsUi;
        private GameObject logo;
        private MouseButtonPointer menuPointer;
        /// <summary>
        /// What was showing before opening, so Close turns back on only what had been on.
        /// </summary>
        private bool settingsUiWasShown;
        private bool logoWasShown;
        private bool menuPointerWasEnabled;
        private Sun sun;
        private Light sunLight;
        private SunlightNightIntensity sunlightIntensity;
        /// <summary>
        /// Sun state at opening: ResetTime and Close write these back.
        /// </summary>
        private float savedGlobalTime;
        private float savedSunIntensity;
        /// <summary>
        /// Hours from global to local time; SetLocalTime subtracts it to turn a local time from the
        /// slider into the sun's global time.
        /// </summary>
        private float localTimeOffset;
        private Weather weather;
        /// <summary>
        /// Weather state at opening; RestoreWeather writes it back.
        /// </summary>
        private WeatherSet savedWeatherTarget;
        private float savedWeatherLerp;
        /// <summary>
        /// Volumetric fog density multipliers at opening; SetVolumetricFog scales from these and
        /// Close restores them.
        /// </summary>
        private float savedDayFogMult;
        private float savedNightFogMult;
        /// <summary>
        /// The weather's own particle systems, one slot per entry of WeatherParticleFields even
        /// when a slot is null.
        /// </summary>
        private ParticleSystem[] weatherParticles;
        /// <summary>
        /// Each weather particle system's useUnscaledTime before opening, at the same index.
        /// </summary>
        private bool[] savedParticleUnscaled;
        /// <summary>
        /// The unscaled time of the next search for extra storm particles.
        /// </summary>
        private float nextParticleScan;
        /// <summary>
        /// Volumetric fog values at opening: day sun colour, density, saturation and mie in slots 0
        /// to 3, then the same four for night in 4 to 7, written back by RestoreFogValues.
        /// </summary>
        private readonly float[] savedFog = new float[8];
        /// <summary>
        /// Storm particle systems taken at or after opening, with each one's earlier
        /// useUnscaledTime in the parallel list at the same index.
        /// </summary>
        private readonly List<ParticleSystem> stormParticles = new List<ParticleSystem>();
        private readonly List<bool> stormParticlesUnscaled = new List<bool>();
        /// <summary>
        /// Set when time or weather changes and consumed once in the next LateUpdate, so fog is
        /// applied after the game's update rather than several times a frame.
        /// </summary>
        private bool weatherFogDirty;
        /// <summary>
        /// The storms WeatherStorms holds, with display names at the same index.
        /// </summary>
        private WanderingStorm[] storms;
        private string[] stormNames;
        /// <summary>
        /// The storm moved into view, or null; the fields below record what it had before, so
        /// ReleaseStorm can undo TakeStorm.
        /// </summary>
        private WanderingStorm summoned;
        private Vector3 summonedLocalPosition;
        private bool summonedActive;
        private ParticleSystem summonedCloud;
        /// <summary>
        /// Whether the cloud system was emitting before it was forced on.
        /// </summary>
        private bool summonedEmitting;
        /// <summary>
        /// True once MoveStorm has filled the storm's empty clouds, telling ReleaseStorm to clear
        /// them.
        /// </summary>
        private bool summonedFilled;
        private ParticleSystem[] summonedSystems;
        private bool[] summonedUnscaled;
        /// <summary>
        /// The summoned storm's first enabled, active lightning component, or null when it has
        /// none.
        /// </summary>
        private WanderingStormLightning lightning;
        /// <summary>
        /// The boxed cooldown before it was raised; null means nothing was saved and nothing is
        /// written back.
        /// </summary>
        private object savedCooldown;
        /// <summary>
        /// The sky brightness multiplier during a flash; 1 leaves the sky alone.
        /// </summary>
        private float flashSky = 1f;
        /// <summary>
        /// Slots 0 to 3 are ambient light, equator, ground and fog colour: skyBase holds the game's
        /// colour and skyWritten what was last written, so scaling doesn't compound.
        /// </summary>
        private readonly Color[] skyBase = new Color[4];
        private readonly Color[] skyWritten = new Color[4];
        private ParticleSystem[] boltSystems;
        /// <summary>
        /// When the last strike started and when its bolts should be paused; 0 in boltHoldEnd means
        /// no hold is pending.
        /// </summary>
        private float strikeTime;
        private float boltHoldEnd;
        /// <summary>
        /// The unscaled time FollowSummonedStorm last ran, which spaces its checks.
        /// </summary>
        private float lastStormFollow;
        /// <summary>
        /// The summoned storm's eye component and its clearness field, found by reflection in
        /// TakeEye; null when the storm has no usable eye.
        /// </summary>
        private Component summonedEye;
        private FieldInfo eyeClearnessField;
        /// <summary>
        /// The eye's outer and inner clearing distances, the clearness shown now, and the value to
        /// restore on release.
        /// </summary>
        private float eyeClearOuter;
        private float eyeClearInner;
        private float eyeClearness;
        private float savedEyeClearness;
        /// <summary>
        /// Overrides the lightning light's intensity while set.
        /// </summary>
        private Setting flashLight;
        /// <summary>
        /// The lightning light while a strike is lit; null when there is no flash to scale.
        /// </summary>
        private Light strikeLight;
        /// <summary>
        /// Whether sky colours and exposure are currently scaled, which skybox was scaled, and the
        /// base and written exposure.
        /// </summary>
        private bool skyScaled;
        private Material scaledSky;
        private float exposureBase;
        private float exposureWritten;
        /// <summary>
        /// The game's own current storm and distance, saved the first time a storm is summoned and
        /// restored by PutStormBack.
        /// </summary>
        private bool gameStormSaved;
        private WanderingStorm savedCurrentStorm;
        private float savedStormDistance;
        /// <summary>
        /// Where the storm was summoned from and the flattened forward at that moment; distance and
        /// direction are measured from these.
        /// </summary>
        private Vector3 summonOrigin;
        private Vector3 summonForward;
        /// <summary>
        /// The blended set whose sky materials were swapped, with the originals and the copies put
        /// in their place.
        /// </summary>
        private WeatherSet skySet;
        private Material savedDaySky;
        private Material savedDawnSky;
        private Material ownDaySky;
        private Material ownDawnSky;
        /// <summary>
        /// The camera's post-processing; the game's profile is kept aside while a copy is edited
        /// and shown.
        /// </summary>
        private PostProcessingBehaviour postProcessing;
        private PostProcessingProfile originalProfile;
        private PostProcessingProfile photoProfile;
        /// <summary>
        /// Field of view at opening, restored on Close and used as the slider's top when the free
        /// camera is off.
        /// </summary>
        private float savedFieldOfView;
        // Depth of field over the sea: the ocean's surface is drawn into a
        // private copy of the camera's depth texture before the effect reads
        // it, and the real texture is put back afterwards.
        private CommandBuffer seaDepthCommands;
        /// <summary>
        /// A flat quad drawn at sea level, the material that writes its depth, and the material
        /// that reads depth back.
        /// </summary>
        private Mesh seaPlane;
        private Material seaDepthMaterial;
        private Material depthReader;
        /// <summary>
        /// A 1×1 float texture holding the screen-centre depth for the asynchronous readback.
        /// </summary>
        private RenderTexture centerDepth;
        private AsyncGPUReadbackRequest centerRequest;
        /// <summary>
        /// At most one readback is pending; the far clip is recorded with it to turn the 0..1
        /// result into metres.
        /// </summary>
        private bool centerPending;
        private float centerFarClip;
        /// <summary>
        /// Set when a shader or GPU feature is missing, so sea depth is never tried again; the
        /// warning flag keeps the depth format message to once.
        /// </summary>
        private bool seaDepthFailed;
        private bool seaDepthWarned;
        /// <summary>
        /// The private depth copy, the real texture it replaces, and whether the global texture is
        /// swapped until AfterDepthOfField.
        /// </summary>
        private RenderTexture privateDepth;
        private RenderTexture realDepth;
        private bool depthSwapped;
        private Camera uiCamera;
        /// <summary>
        /// The UI camera's culling mask and the HUD renderers' enabled states, saved while the HUD
        /// is hidden.
        /// </summary>
        private int savedUiCullingMask;
        private Renderer[] hudRenderers;
        private bool[] savedHudRendererStates;
        private bool hudHidden;
        private bool uiHidden;

        /// <summary>
        /// The narrowest field of view the slider allows.
        /// </summary>
        private const float MinimumFieldOfView = 20f;
        // The reach of the focus distance slider, in metres.
        private const float MinimumFocusDistance = 0.1f;
        /// <summary>
        /// Both limits also apply to the centre-focus result; the slider is logarithmic between
        /// them.
        /// </summary>
        private const float MaximumFocusDistance = 300f;
        /// <summary>
        /// Shown at the bottom of the panel.
        /// </summary>
        private const string Hint = "B: free camera, look with the right mouse button held\n" +
            "Hide UI: ESC shows the panel again. ESC: leave";

        // The panel's layout, in the settings page's own units.
        private const float PanelWidth = 3.04f;
        /// <summary>
        /// Rows stack downward from y = 0 at the panel's top; each height is the vertical space one
        /// row takes.
        /// </summary>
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
        /// Horizontal columns: labels end at 1.3, the less step spans 1.38 to 1.51, the strip 1.545
        /// to 2.145, and the more step is centred at 2.245 after the same 0.035 gap.
        /// </summary>
        private const float LabelRight = 1.3f;
        private const float StepLeft = 1.38f;
        private const float StepWidth = 0.13f;
        private const float StepGap = 0.035f;
        private const float StripLeft = 1.545f;
        private const float StripWidth = 0.6f;
        private const float MoreCentre = StripLeft + StripWidth + StepGap + StepWidth * 0.5f;
        /// <summary>
        /// Values end at 2.69 and the reset button is centred at 2.815, inside the 3.04 width.
        /// </summary>
        private const float ValueRight = 2.69f;
        private const float ResetCentre = 2.815f;
        private const float HintHeight = 0.26f;
        /// <summary>
        /// The paper extends 0.08 past every edge of the panel.
        /// </summary>
        private const float PaperMargin = 0.08f;
        /// <summary>
        /// Local depths: text at -0.01 sits just nearer the camera than plates at 0, with the paper
        /// behind both at 0.16.
        /// </summary>
        private const float PaperDepth = 0.16f;
        private const float TextDepth = -0.01f;
        private const float SmallText = 0.85f;
        /// <summary>
        /// Each slider shows 0 to 20 bar glyphs.
        /// </summary>
        private const int BarCount = 20;
        /// <summary>
        /// The panel sits 3 units in front of the UI camera, at most at scale 0.72 of the page,
        /// with a margin of 4% of the view's half height.
        /// </summary>
        private const float PanelDistance = 3f;
        private const float PanelScale = 0.72f;
        private const float ScreenMargin = 0.04f;
        /// <summary>
        /// Alpha multiplier for disabled rows and buttons.
        /// </summary>
        private const float DimAlpha = 0.35f;
        /// <summary>
        /// A held step button repeats after 0.4 s, then every 0.06 s.
        /// </summary>
        private const float StepRepeatDelay = 0.4f;
        private const float StepRepeatInterval = 0.06f;
        /// <summary>
        /// Storm distance is in kilometres; MoveStorm multiplies by 1000.
        /// </summary>
        private const float MaximumStormDistance = 20f;
        private const float DefaultStormDistance = 8f;
        private const float MaximumFlashLight = 20f;
        private const float MaximumFlashSky = 4f;
        /// <summary>
        /// Seconds after a strike at which the lightning is held and its bolts paused.
        /// </summary>
        private const float HoldAge = 0.69f;
        /// <summary>
        /// The summoned storm's distance and eye are checked at most every 0.05 s.
        /// </summary>
        private const float StormFollowInterval = 0.05f;
        /// <summary>
        /// Seconds for an eye's clearness to move across its whole 0..1 range.
        /// </summary>
        private const float EyeOpenSeconds = 1.5f;

        /// <summary>
        /// The other mod's body object, found at opening; null disables the hide-body checkbox.
        /// </summary>
        private GameObject playerBody;
        private bool bodyHidden;
        /// <summary>
        /// Whether ForceVisible(true) has been sent, so it is sent only on a change.
        /// </summary>
        private bool bodyForcedVisible;
        /// <summary>
        /// Members of the other mod, null unless ConnectPlayerModel found them.
        /// </summary>
        private static MethodInfo playerModelMenuHide;
        private static MethodInfo playerModelMenuReopen;
        private static MethodInfo playerModelForceVisible;
        private static PropertyInfo playerModelBody;

        /// <summary>
        /// Each Setting's Set flag is false until the panel changes it; until then the game's own
        /// value is used and shown.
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
        /// 0 means no preset: the weather follows the game or the summoned storm.
        /// </summary>
        private int weatherPreset;
        private bool depthOfField;
        private bool focusAtCenter;
        /// <summary>
        /// Focus distance in metres, set by its slider or by the centre readback.
        /// </summary>
        private float focusDistance;
        private float aperture;
        private bool showGrid;
        private bool mouseOverPanel;
        private bool stormSummoned;
        private int stormIndex;
        /// <summary>
        /// Storm distance in kilometres and direction in degrees from the summoning forward.
        /// </summary>
        private float stormDistance;
        private float stormDirection;

        /// <summary>
        /// The panel built once by EnsurePanel, its height in page units and the paper's rectangle
        /// in panel-local units.
        /// </summary>
        private Transform panelRoot;
        private float panelHeight;
        private Rect paperArea;
        /// <summary>
        /// One row per slider, in the order hits refer to them by index.
        /// </summary>
        private SliderRow[] sliderRows;
        private Renderer[] weatherPlates;
        private TextMesh depthOfFieldMark;
        private TextMesh focusAtCenterMark;
        private TextMesh focusAtCenterLabel;
        private Renderer focusAtCenterPlate;
        private TextMesh hideBodyMark;
        private TextMesh gridMark;
        private TextMesh hideBodyLabel;
        private Renderer hideBodyPlate;
        private TextMesh stormNameText;
        private Renderer stormPreviousPlate;
        private Renderer stormNextPlate;
        private Renderer summonPlate;
        private Renderer lightningPlate;
        private TextMesh lightningText;
        /// <summary>
        /// The settings page's on and off plate materials, also used to show what is disabled.
        /// </summary>
        private Material plateOn;
        private Material plateOff;
        private Color ink;
        private Color barColour;
        private Color plateInk;
        /// <summary>
        /// The slider being dragged, if any.
        /// </summary>
        private SliderRow dragged;
        private float nextStepTime;
        /// <summary>
        /// What RefreshPanel last showed, so it writes only what changed; -1 forces a write.
        /// </summary>
        private int shownPreset;
        private int shownChecks;
        private int shownStorm;
        /// <summary>
        /// Screen size at the last layout; a change moves the panel again.
        /// </summary>
        private int layoutWidth;
        private int layoutHeight;
        /// <summary>
        /// Every clickable area in panel-local units, in the order added; HandlePointer takes the
        /// first that contains the pointer.
        /// </summary>
        private readonly List<Hit> hits = new List<Hit>();
        /// <summary>
        /// barTexts[i] holds i bar glyphs, barTexts[0] none.
        /// </summary>
        private readonly string[] barTexts = new string[BarCount + 1];
        /// <summary>
        /// Indexes into hits; -1 means none.
        /// </summary>
        private int hovered = -1;
        private int steppedHit = -1;

        /// <summary>
        /// Set true in Open only after all saving is done, and false at the start of Close.
        /// </summary>
        internal static bool IsOpen { get; private set; }

        // Also claimed on the frame it closes, so the ESC that closed it
        // doesn't open the pause menu as well.
        internal static bool ClaimsPauseKey => IsOpen || closedFrame == Time.frameCount;

        // With Hide UI the panel is hidden while the view stays as it is.
        internal static bool IsPanelShown => IsOpen && instance != null && !instance.uiHidden;

        // The panel draws behind what it's over, so a click here would still
        // be picked up by whatever is behind it.
        internal static bool IsMouseOverPanel => IsPanelShown && instance.mouseOverPanel;

        /// <summary>
        /// True only once ConnectPlayerModel has registered its entry, since it sets the hide
        /// method last and clears it on failure.
        /// </summary>
        internal static bool UsesPlayerModelMenu => playerModelMenuHide != null;

        internal void Initialize(FreeCameraController owner, FreeCameraAndCollisionPlugin ownerPlugin)
        {
            // Sets the static instance; the component stays disabled until Open, so Update,
            // LateUpdate and OnGUI don't run while closed.
            controller = owner;
            plugin = ownerPlugin;
            instance = this;
            if (!IsOpen) enabled = false;
        }

        // Adds a Photo Mode entry to Player Model's pause menu when that mod
        // is loaded.
        internal static void ConnectPlayerModel(FreeCameraAndCollisionPlugin ownerPlugin)
        {
            // Does nothing when the other mod isn't loaded.
            if (!Chainloader.PluginInfos.ContainsKey(PlayerModelGuid)) return;
            try
            {
                // Its types and members are looked up by name; any missing one stops the
                // connection with a logged message and nothing registered.
                Type menuType = AccessTools.TypeByName("SailwindPlayerModel.ModPauseMenu");
                Type entryType = menuType?.GetNestedType("Entry");
                FieldInfo claimHolder = AccessTools.Field(
                    AccessTools.TypeByName("SailwindPlayerModel.PauseMenuPatches"), "ExtraPauseKeyClaim");
                MethodInfo register = menuType != null ? AccessTools.Method(menuType, "Register") : null;
                MethodInfo hide = menuType != null ? AccessTools.Method(menuType, "Hide") : null;
                MethodInfo reopen = menuType != null ? AccessTools.Method(menuType, "Reopen") : null;
                if (entryType == null || claimHolder == null || register == null ||
                    hide == null || reopen == null)
                {
                    ownerPlugin.LogInitializationError(
                        "Photo mode: Player Model's pause menu was not found; the Photo Mode button is not added.");
                    return;
                }
                // The entry is created and filled by field name: id, order, a label function and
                // OpenFromMenu as its click action.
                object entry = Activator.CreateInstance(entryType);
                entryType.GetField("Id").SetValue(entry, PlayerModelEntryId);
                entryType.GetField("Order").SetValue(entry, 200);
                entryType.GetField("Label").SetValue(entry, (Func<string>)(() => "Photo Mode"));
                entryType.GetField("OnClick").SetValue(entry, (Action)OpenFromMenu);
                // Chained onto the claim its own patch reads, so whatever
                // claimed the key before still does.
                Func<bool> previousClaim = claimHolder.GetValue(null) as Func<bool>;
                claimHolder.SetValue(null, (Func<bool>)(() => ClaimsPauseKey || (previousClaim != null && previousClaim())));
                // Registers the entry, then keeps hide and reopen so Open and Close drive the
                // other menu instead of the game's settings page.
                register.Invoke(null, new[] { entry });
                playerModelMenuHide = hide;
                playerModelMenuReopen = reopen;
                // Optional: without these the body can't be hidden or forced visible, and the
                // related checkbox stays disabled.
                Type modelType = AccessTools.TypeByName("SailwindPlayerModel.PlayerModel");
                playerModelForceVisible = modelType != null ? AccessTools.Method(modelType, "ForceVisible") : null;
                playerModelBody = modelType != null ? AccessTools.Property(modelType, "Body") : null;
            }
            catch (Exception exception)
            {
                // A failure part way through clears the hide method, so UsesPlayerModelMenu
                // reports false.
                playerModelMenuHide = null;
                ownerPlugin.LogInitializationError(
                    "Photo mode: could not connect to Player Model's pause menu: " + exception.GetBaseException().Message);
            }
        }

        // A Photo Mode button on the game's own settings page, copied from its
        // recover button.
        internal static void EnsureGameMenuButton(StartMenu startMenu)
        {
            // Returns unchanged when the page or its recover button is missing or the copy already
            // exists, so repeated calls add only one button.
            GameObject settings = SettingsUiField?.GetValue(startMenu) as GameObject;
            Transform recover = settings != null ? settings.transform.Find("button recover") : null;
            if (recover == null || recover.parent.Find(GameMenuButtonName) != null) return;
            // Instantiate copies the recover button with its components under the same parent,
            // then renames, moves and relabels it.
            Transform button = Instantiate(recover.gameObject, recover.parent).transform;
            button.name = GameMenuButtonName;
            button.localPosition = GameMenuButtonPosition;
            button.localRotation = recover.localRotation;
            button.localScale = recover.localScale;
            // Forced active since the source may be inactive at the time.
            button.gameObject.SetActive(true);
            // includeInactive relabels every text in the copy, hidden ones too.
            foreach (TextMesh text in button.GetComponentsInChildren<TextMesh>(true))
                text.text = "Photo Mode";
        }

        internal static bool IsGameMenuButton(StartMenuButton button)
        {
            // The clicked button sits on a child of the copy, so its parent's name identifies it.
            Transform parent = button.transform.parent;
            return parent != null && parent.name == GameMenuButtonName;
        }

        internal static void OpenFromMenu()
        {
            // Ignored until Initialize has run and while already open.
            if (instance != null && !IsOpen) instance.Open();
        }

        private void Open()
        {
            // Every precondition is checked before anything is changed: a game in play, not
            // loading, in the cursor menu, not in a shipyard, with the menu, camera, sun and
            // weather present.
            Camera unityCamera = controller.UnityCamera;
            menu = menu != null ? menu : FindObjectOfType<StartMenu>();
            if (!GameState.playing || GameState.currentlyLoading || !GameState.inCursorMenu ||
                GameState.currentShipyard != null || menu == null || unityCamera == null ||
                Sun.sun == null || Weather.instance == null) return;
            settingsUi = SettingsUiField.GetValue(menu) as GameObject;
            Transform centerEye = controller.CenterEye;
            // The UI camera is found by name under the centre eye; without it EnsurePanel fails
            // and Open returns before saving anything.
            Transform ui = centerEye != null ? centerEye.Find("UI camera") : null;
            uiCamera = ui != null ? ui.GetComponent<Camera>() : null;
            // The panel is built before any game state is touched, so a failure leaves the game as
            // it was.
            if (!EnsurePanel()) return;
            logo = LogoField.GetValue(menu) as GameObject;
            // The other mod's menu is hidden, and the game's settings page is closed through its
            // own method only if it was showing.
            playerModelMenuHide?.Invoke(null, null);
            settingsUiWasShown = settingsUi != null && settingsUi.activeSelf;
            if (settingsUiWasShown) DisableSettingsMenuMethod.Invoke(menu, null);
            logoWasShown = logo != null && logo.activeSelf;
            if (logoWasShown) logo.SetActive(false);
            // The menu's pointer is switched off while open; Close returns it to its earlier
            // state.
            menuPointer = menu.GetComponent<MouseButtonPointer>();
            menuPointerWasEnabled = menuPointer != null && menuPointer.enabled;
            if (menuPointer != null) menuPointer.enabled = false;
            sun = Sun.sun;
            sunLight = sun.GetComponent<Light>();
            sunlightIntensity = sun.GetComponent<SunlightNightIntensity>();
            // Saved so ResetTime and Close can restore the sun exactly.
            savedGlobalTime = sun.globalTime;
            savedSunIntensity = sunLight != null ? sunLight.intensity : 0f;
            // The region's offset of local from global time, in hours, wrapped
            // into -12..12.
            localTimeOffset = Mathf.DeltaAngle(0f, (sun.localTime - sun.globalTime) * 15f) / 15f;
            weather = Weather.instance;
            savedWeatherTarget = weather.targetWeatherSet;
            // Unboxes the private float; the field must resolve.
            savedWeatherLerp = (float)WeatherLerpField.GetValue(weather);
            VolufogManager fog = VolufogManager.instance;
            // Fog is saved only when the manager exists; every restore checks for it too.
            if (fog != null)
            {
                savedFog[0] = fog.sunColorMult; savedFog[1] = fog.dayDensity; savedFog[2] = fog.daySaturaion; savedFog[3] = fog.dayMie;
                savedFog[4] = fog.moonColorMult; savedFog[5] = fog.nightDensity; savedFog[6] = fog.nightSaturation; savedFog[7] = fog.nightMie;
                savedDayFogMult = fog.dayDensityMult; savedNightFogMult = fog.nightDensityMult;
            }
            // Fresh arrays each opening; a missing system leaves null in its slot so index i
            // always matches WeatherParticleFields[i].
            weatherParticles = new ParticleSystem[WeatherParticleFields.Length];
            savedParticleUnscaled = new bool[WeatherParticleFields.Length];
            for (int i = 0; i < WeatherParticleFields.Length; i++)
            {
                ParticleSystem system = WeatherParticleFields[i]?.GetValue(weather) as ParticleSystem;
                weatherParticles[i] = system;
                if (system != null)
                {
                    ParticleSystem.MainModule main = system.main;
                    savedParticleUnscaled[i] = main.useUnscaledTime;
                    main.useUnscaledTime = true;
                }
            }
            // Storm names and the starting index are gathered first, then every storm's particles,
            // including inactive ones, are switched to unscaled time with their earlier settings
            // recorded.
            CollectStorms();
            for (int i = 0; storms != null && i < storms.Length; i++)
            {
                if (storms[i] != null)
                    TakeStormParticles(storms[i].GetComponentsInChildren<ParticleSystem>(true));
            }
            // atOpen is true, so extra storm particles already present keep their own recorded
            // setting.
            ScanBetterStormParticles(true);
            postProcessing = unityCamera.GetComponent<PostProcessingBehaviour>();
            originalProfile = postProcessing != null ? postProcessing.profile : null;
            // The panel edits a copy, so the game's profile asset is never changed; Close puts the
            // original back and destroys the copy.
            if (originalProfile != null)
            {
                photoProfile = Instantiate(originalProfile);
                postProcessing.profile = photoProfile;
            }
            savedFieldOfView = unityCamera.fieldOfView;
            // Found again each opening, as the body can change between openings.
            playerBody = FindPlayerBody();
            // Controls start fresh each opening.
            ResetControls();
            uiHidden = false;
            // IsOpen is set after all saving, then the component is enabled so Update runs, then
            // the panel is shown.
            IsOpen = true;
            enabled = true;
            ShowPanel();
        }

        private void Close(bool showMenu)
        {
            // Close can be reached from Leave, ESC, a game state change or quitting; the guard
            // makes later calls do nothing.
            if (!IsOpen) return;
            // The free camera is left first, so field of view and body state are restored against
            // the normal camera.
            FreeCameraController.ExitActiveCamera();
            IsOpen = false;
            // Lets ClaimsPauseKey hold the ESC press for the rest of this frame.
            closedFrame = Time.frameCount;
            // Panel, HUD, cursor and body are restored before the rendering and world state.
            HidePanel();
            uiHidden = false;
            SetHudHidden(false);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SetBodyForcedVisible(false);
            if (bodyHidden && playerBody != null) playerBody.SetActive(true);
            bodyHidden = false;
            if (postProcessing != null && originalProfile != null) postProcessing.profile = originalProfile;
            if (photoProfile != null) { Destroy(photoProfile); photoProfile = null; }
            // The private depth texture is released; realDepth is dropped so no stale texture is
            // swapped back.
            if (privateDepth != null) privateDepth.Release();
            realDepth = null;
            if (controller.UnityCamera != null) controller.UnityCamera.fieldOfView = savedFieldOfView;
            // Sun time and light go back to their saved values whatever the time slider did.
            sun.globalTime = savedGlobalTime;
            if (sunLight != null) sunLight.intensity = savedSunIntensity;
            // The storm is put back before the weather, so the saved target, blend and fog are the
            // last values written.
            PutStormBack();
            RestoreWeather();
            // Every particle system taken is set back to the time it ran on
            // before, and the record is cleared for the next opening.
            for (int i = 0; i < stormParticles.Count; i++)
            {
                if (stormParticles[i] != null)
                {
                    ParticleSystem.MainModule main = stormParticles[i].main;
                    main.useUnscaledTime = stormParticlesUnscaled[i];
                }
            }
            stormParticles.Clear();
            stormParticlesUnscaled.Clear();
            // The weather's own systems go back to their saved time modes, index by index.
            for (int i = 0; i < weatherParticles.Length; i++)
            {
                if (weatherParticles[i] != null)
                {
                    ParticleSystem.MainModule main = weatherParticles[i].main;
                    main.useUnscaledTime = savedParticleUnscaled[i];
                }
            }
            // Only the multipliers need restoring here; RestoreWeather has already written the
            // other fog values.
            VolufogManager fog = VolufogManager.instance;
            if (fog != null) { fog.dayDensityMult = savedDayFogMult; fog.nightDensityMult = savedNightFogMult; }
            if (menuPointer != null) menuPointer.enabled = menuPointerWasEnabled;
            // showMenu is false on quit or when the game left the menu; otherwise the logo comes
            // back and the other mod's menu is reopened in preference to the game's settings page.
            if (showMenu)
            {
                if (logoWasShown && logo != null) logo.SetActive(true);
                if (playerModelMenuReopen != null)
                    playerModelMenuReopen.Invoke(null, null);
                else if (settingsUiWasShown)
                    EnableSettingsMenuMethod.Invoke(menu, null);
            }
            // Disabling stops Update, LateUpdate and OnGUI until the next Open.
            enabled = false;
        }

        private void Update()
        {
            if (!IsOpen) return;
            // If the game leaves play or the cursor menu, the mode closes without reopening the
            // menu.
            if (!GameState.playing || !GameState.inCursorMenu) { Close(false); return; }
            // ESC, F10 or joystick button 6.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F10) ||
                Input.GetKeyDown(KeyCode.JoystickButton6))
            {
                // With the UI hidden this shows the panel again; otherwise it leaves.
                if (uiHidden) SetUiHidden(false);
                else Close(true);
                return;
            }
            if (!uiHidden)
            {
                // UpdatePanel can close the mode through the Leave button, so nothing else runs
                // after it in that case.
                UpdatePanel();
                if (!IsOpen) return;
            }
            // The storm's distance and eye are tracked even with the UI hidden, so a free camera
            // moving through it is followed.
            if (summoned != null) FollowSummonedStorm();
            // Better Storms' particles can appear later, so they are looked
            // for again now and then.
            if (Time.unscaledTime >= nextParticleScan) ScanBetterStormParticles(false);
        }

        // Makes particle systems run on unscaled time, recording what each ran
        // on before so closing puts it back.
        private void TakeStormParticles(ParticleSystem[] systems)
        {
            // Each system's flag is read from the system itself before it is taken.
            for (int i = 0; i < systems.Length; i++)
                TakeStormParticle(systems[i], systems[i] != null && systems[i].main.useUnscaledTime);
        }

        private void TakeStormParticle(ParticleSystem system, bool wasUnscaled)
        {
            // A system already taken is skipped: recording it again would save the true it was set
            // to, and Close would leave it on unscaled time.
            if (system == null || stormParticles.Contains(system)) return;
            ParticleSystem.MainModule main = system.main;
            stormParticles.Add(system);
            stormParticlesUnscaled.Add(wasUnscaled);
            main.useUnscaledTime = true;
        }

        // Better Storms keeps some particles outside the storm objects: rain
        // and snow under the shifting world, sand beside Weather's own.
        private void ScanBetterStormParticles(bool atOpen)
        {
            // Once a second, so finding them isn't a search every frame.
            nextParticleScan = Time.unscaledTime + 1f;
            // A system found after opening is recorded with what weather slot 3 had before
            // opening, instead of its current flag.
            bool rainWasUnscaled = savedParticleUnscaled.Length > 3 && savedParticleUnscaled[3];
            Transform shifting = Refs.shiftingWorld;
            // Sand particles are looked for beside weather slot 3, under its parent.
            ParticleSystem ownSand = weatherParticles.Length > 3 ? weatherParticles[3] : null;
            Transform sand = ownSand != null ? ownSand.transform.parent : null;
            TakeBetterStormParticle(shifting != null ? shifting.Find("Better Storm Rain") : null, atOpen, rainWasUnscaled);
            TakeBetterStormParticle(shifting != null ? shifting.Find("Better Storm Gentle Snow Particles") : null, atOpen, rainWasUnscaled);
            TakeBetterStormParticle(sand != null ? sand.Find("Better Storm Sand Particles") : null, atOpen, rainWasUnscaled);
        }

        private void TakeBetterStormParticle(Transform found, bool atOpen, bool rainWasUnscaled)
        {
            ParticleSystem system = found != null ? found.GetComponent<ParticleSystem>() : null;
            if (system != null) TakeStormParticle(system, atOpen ? system.main.useUnscaledTime : rainWasUnscaled);
        }

        // Runs after the game's own updates, so what is written here holds
        // for the frame.
        private void LateUpdate()
        {
            // Nothing is applied while closed, though the component is disabled then anyway.
            if (!IsOpen) return;
            // With the time set, the sun's light follows the sun's height and
            // dims under water.
            if (time.Set && sunLight != null && sunlightIntensity != null)
                sunLight.intensity = sun.dummySun.position.y < sun.nightLightOffHeight
                    ? 0f
                    : sunlightIntensity.dayIntensity *
                      Mathf.InverseLerp(-25f, -1f, controller.CenterEye.position.y);
            // Fog follows time and weather changes once per frame, after the game's update.
            if (weatherFogDirty)
            {
                weatherFogDirty = false;
                ApplyWeatherFog();
            }
            // A pending hold pins the lightning timer each frame until the bolts are paused.
            if (boltHoldEnd > 0f) HoldBolts();
            // The lightning flash scales the sky while it lasts.
            if (strikeLight != null) ApplyFlash();
            else if (skyScaled) RestoreSky();
            // A finished readback is consumed once; its result is used only if focus at centre is
            // still on and the request didn't fail. GetData returns the single texel of the 1×1
            // float target.
            if (centerPending && centerRequest.done)
            {
                centerPending = false;
                if (focusAtCenter && !centerRequest.hasError)
                    focusDistance = CenterFocus(centerRequest.GetData<float>(0)[0]);
            }
            // Rebuilt every frame, so changes the game makes to its own profile still show through
            // where the panel has set nothing.
            ApplyPicture();
            // A set field of view holds over the one the free camera puts back when B turns it
            // off.
            if (fieldOfView.Set) SetFieldOfView(fieldOfView.Value);
            // Applied last, over the fog density the game set this frame.
            if (fogDensity.Set) RenderSettings.fogDensity *= fogDensity.Value;
            // The body is forced visible only while the free camera is on and the boat camera off;
            // the call is sent only on a change.
            SetBodyForcedVisible(FreeCameraController.IsFreeCameraOn && !BoatCamera.on);
        }

        private void OnApplicationQuit()
        {
            // Puts the game's objects back on quit without reopening the menu.
            Close(false);
        }

        private void SetLocalTime(float localTime)
        {
            // For example, with an offset of 3 h, local 2:00 gives Repeat(-1, 24) = 23:00 global.
            sun.globalTime = Mathf.Repeat(localTime - localTimeOffset, 24f);
            // Fog is refreshed in LateUpdate, since the time changes which fog applies.
            weatherFogDirty = true;
        }

        private void ResetTime()
        {
            // The saved light is written back as well, since LateUpdate stops driving it once the
            // time is no longer set.
            sun.globalTime = savedGlobalTime;
            if (sunLight != null) sunLight.intensity = savedSunIntensity;
            weatherFogDirty = true;
        }

        // Preset 0 is the game's own weather, or the summoned storm's.
        private void SetWeatherPreset(int preset)
        {
            // Pressing the lit preset gives 0, which hands the weather back to the summoned storm
            // if there is one, else to the saved weather.
            weatherPreset = preset;
            if (preset == 0 && summoned != null) ApplySummonedWeather();
            else if (preset == 0) RestoreWeather();
            else
            {
                // A preset sets the region's matching set as target with the blend at 1.
                weather.targetWeatherSet = PresetSet(preset);
                WeatherLerpField.SetValue(weather, 1f);
            }
            weatherFogDirty = true;
        }

        private WeatherSet PresetSet(int preset)
        {
            // Presets 1 to 3 are clear, cloudy and rain; any other value, in practice 4, is storm.
            Region region = weather.currentRegion;
            switch (preset)
            {
                case 1: return region.clearWeather;
                case 2: return region.cloudyWeather;
                case 3: return region.rainWeather;
                default: return region.stormWeather;
            }
        }

        private VolufogSet PresetFog(int preset)
        {
            // The fog counterpart of PresetSet, numbered the same.
            Region region = weather.currentRegion;
            switch (preset)
            {
                case 1: return region.clearVolufog;
                case 2: return region.cloudyVolufog;
                case 3: return region.rainVolufog;
                default: return region.stormVolufog;
            }
        }

        private void ApplyWeatherFog()
        {
            // Precedence: a preset's fog, then the summoned storm's weather, then the game's own
            // storm applied again when the time is set, else the fog saved at opening.
            VolufogManager fog = VolufogManager.instance;
            if (fog == null) return;
            if (weatherPreset != 0)
            {
                fog.ApplySet(PresetFog(weatherPreset));
                return;
            }
            if (summoned != null)
            {
                ApplySummonedWeather();
                return;
            }
            if (time.Set && WeatherStorms.instance != null)
            {
                WeatherStorms.instance.ApplyStorm();
                return;
            }
            RestoreFogValues(fog);
        }

        private void CollectStorms()
        {
            WeatherStorms weatherStorms = WeatherStorms.instance;
            // Without WeatherStorms or its storms array there are no names, which disables the
            // storm buttons.
            storms = weatherStorms != null ? StormsField?.GetValue(weatherStorms) as WanderingStorm[] : null;
            int count = storms != null ? storms.Length : 0;
            stormNames = new string[count];
            stormIndex = 0;
            // The selection starts on the game's current storm, or on the first when it isn't in
            // the list.
            WanderingStorm current = weatherStorms != null ? weatherStorms.GetCurrentStorm() : null;
            int gameStorms = 0;
            for (int i = 0; i < count; i++)
            {
                string name = storms[i] != null ? storms[i].name : string.Empty;
                // Names after "Better Storm " are shown bare; the rest are numbered in order, e.g.
                // "Better Storm Squall", null, "storm" show as Squall, Game storm 1, Game storm 2.
                stormNames[i] = name.StartsWith("Better Storm ")
                    ? name.Substring("Better Storm ".Length)
                    : "Game storm " + (++gameStorms).ToString();
                if (storms[i] == current) stormIndex = i;
            }
        }

        private void SummonStorm()
        {
            WeatherStorms weatherStorms = WeatherStorms.instance;
            // Does nothing without WeatherStorms, a storm at the selected index or an origin.
            WanderingStorm storm = stormIndex < storms.Length ? storms[stormIndex] : null;
            Transform origin = StormDistanceOrigin(weatherStorms);
            if (weatherStorms == null || storm == null || origin == null) return;
            // The game's storm is saved only on the first summon, so switching or summoning again
            // keeps the original.
            if (!gameStormSaved)
            {
                savedCurrentStorm = weatherStorms.GetCurrentStorm();
                savedStormDistance = WeatherStorms.currentStormDistance;
                gameStormSaved = true;
            }
            // Origin and flattened forward are fixed per summon, so the direction slider turns
            // about a fixed line; looking straight up or down falls back to world forward.
            summonOrigin = origin.position;
            Vector3 forward = origin.forward;
            forward.y = 0f;
            summonForward = forward.sqrMagnitude > 1e-06f ? forward.normalized : Vector3.forward;
            // Summoning the same storm again only moves it.
            if (summoned != storm)
            {
                ReleaseStorm();
                TakeStorm(storm);
            }
            stormSummoned = true;
            // Preset 0 lets the summoned storm drive the weather.
            weatherPreset = 0;
            MoveStorm();
        }

        private void ChangeSummonedStorm()
        {
            // Only swaps when a storm is summoned; otherwise changing the selection only changes
            // the name shown.
            WanderingStorm storm = storms[stormIndex];
            if (summoned == null || storm == null || storm == summoned) return;
            ReleaseStorm();
            TakeStorm(storm);
            MoveStorm();
        }

        /// <summary>
        /// Records everything ReleaseStorm restores: local position, active flag, each particle
        /// system's time mode and the cloud's emission.
        /// </summary>
        private void TakeStorm(WanderingStorm storm)
        {
            summoned = storm;
            summonedLocalPosition = storm.transform.localPosition;
            summonedActive = storm.active;
            summonedSystems = storm.GetComponentsInChildren<ParticleSystem>(true);
            summonedUnscaled = new bool[summonedSystems.Length];
            for (int i = 0; i < summonedSystems.Length; i++)
            {
                ParticleSystem.MainModule main = summonedSystems[i].main;
                summonedUnscaled[i] = main.useUnscaledTime;
                main.useUnscaledTime = true;
            }
            // The cloud's emission is forced on so an empty storm fills.
            summonedCloud = BottomParticlesField?.GetValue(storm) as ParticleSystem;
            summonedEmitting = summonedCloud != null && summonedCloud.emission.enabled;
            if (summonedCloud != null)
            {
                ParticleSystem.EmissionModule emission = summonedCloud.emission;
                emission.enabled = true;
            }
            // Reset per storm; set only if MoveStorm has to fill the clouds.
            summonedFilled = false;
            TakeEye(storm);
            // Starts the eye and distance check interval from now.
            lastStormFollow = Time.unscaledTime;
            lightning = StrikingLightning(storm);
            // An empty array when there is no lightning, so the bolt loops need no null check.
            boltSystems = lightning != null ? lightning.GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[0];
            boltHoldEnd = 0f;
            // The storm's own lightning is held back; it only strikes on request.
            savedCooldown = lightning != null ? CooldownField?.GetValue(lightning) : null;
            if (savedCooldown != null) CooldownField.SetValue(lightning, float.MaxValue);
        }

        private static WanderingStormLightning StrikingLightning(WanderingStorm storm)
        {
            // includeInactive finds all, but only the first enabled one on an active object is
            // used; null means lightning can't be summoned.
            WanderingStormLightning[] all = storm.GetComponentsInChildren<WanderingStormLightning>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].enabled && all[i].gameObject.activeInHierarchy) return all[i];
            }
            return null;
        }

        private static bool IsBolt(ParticleSystem system)
        {
            // Bolts are told apart by name prefix: they are not pre-filled and are stopped and
            // cleared on release.
            return system.name.StartsWith("lightning");
        }

        // Places the summoned storm at the chosen distance and direction from
        // where it was summoned, and fills its clouds at once if it was empty.
        private void MoveStorm()
        {
            // For example, distance 8 and direction 90 place the storm 8000 m to the right of the
            // summoning forward; the storm keeps its own height.
            Vector3 position = summonOrigin +
                Quaternion.Euler(0f, stormDirection, 0f) * summonForward * (stormDistance * 1000f);
            position.y = summoned.transform.position.y;
            summoned.transform.position = position;
            // The storm is made active, then its weather is applied before its particles are
            // checked.
            summoned.active = true;
            ApplySummonedWeather();
            // An empty cloud means a fresh storm: every other emitting system is simulated 60 s
            // and played so the clouds show at once, and ReleaseStorm later clears them.
            if (summonedCloud != null && summonedCloud.particleCount == 0)
            {
                for (int i = 0; i < summonedSystems.Length; i++)
                {
                    ParticleSystem system = summonedSystems[i];
                    if (system != null && !IsBolt(system) && system.particleCount == 0 && system.emission.enabled)
                    {
                        system.Simulate(60f, false, true);
                        system.Play(false);
                    }
                }
                summonedFilled = true;
            }
        }

        private void ApplySummonedWeather()
        {
            // Does nothing without WeatherStorms or an origin.
            WeatherStorms weatherStorms = WeatherStorms.instance;
            Transform origin = StormDistanceOrigin(weatherStorms);
            if (weatherStorms == null || origin == null) return;
            // The sky materials are owned before ApplyStorm writes the storm sky, so the clear
            // set's materials aren't changed.
            OwnBlendSky(weatherStorms);
            // The summoned storm becomes current and its distance is measured from the same
            // origin, so ApplyStorm blends for it.
            CurrentStormField.SetValue(weatherStorms, summoned);
            WeatherStorms.currentStormDistance = Vector3.Distance(origin.position, summoned.transform.position);
            weatherStorms.ApplyStorm();
            // With no preset the blended set becomes the weather target at full blend; with a
            // preset the weather stays, and only fog is refreshed next LateUpdate.
            if (weatherPreset == 0)
            {
                weather.targetWeatherSet = BlendedSetField.GetValue(weatherStorms) as WeatherSet;
                WeatherLerpField.SetValue(weather, 1f);
            }
            else
            {
                weatherFogDirty = true;
            }
        }

        // A storm with an eye clears as the viewer gets inside it.
        private void TakeEye(WanderingStorm storm)
        {
            // Found by type name; the storm is treated as eyeless unless shownClearness, a Shape
            // with HasEye true and float ClearOuter and ClearInner, and a float clearness all
            // resolve.
            summonedEye = storm.GetComponent("StormEye");
            Type eyeType = summonedEye != null ? summonedEye.GetType() : null;
            eyeClearnessField = eyeType != null ? AccessTools.Field(eyeType, "shownClearness") : null;
            object shape = eyeType != null ? AccessTools.Property(eyeType, "Shape")?.GetValue(summonedEye, null) : null;
            Type shapeType = shape?.GetType();
            if (eyeClearnessField == null || shapeType == null ||
                !(AccessTools.Field(shapeType, "HasEye")?.GetValue(shape) is bool hasEye) || !hasEye ||
                !(AccessTools.Field(shapeType, "ClearOuter")?.GetValue(shape) is float clearOuter) ||
                !(AccessTools.Field(shapeType, "ClearInner")?.GetValue(shape) is float clearInner) ||
                !(eyeClearnessField.GetValue(summonedEye) is float clearness))
            {
                summonedEye = null;
                return;
            }
            eyeClearOuter = clearOuter;
            eyeClearInner = clearInner;
            savedEyeClearness = clearness;
            // Clearness starts from the storm's own value, raised to 0 if below.
            eyeClearness = Mathf.Max(0f, clearness);
        }

        private void FollowSummonedStorm()
        {
            // Runs at most every 0.05 s of unscaled time.
            float elapsed = Time.unscaledTime - lastStormFollow;
            if (elapsed < StormFollowInterval) return;
            lastStormFollow = Time.unscaledTime;
            Transform origin = StormDistanceOrigin(WeatherStorms.instance);
            if (origin == null) return;
            Vector3 offset = summoned.transform.position - origin.position;
            // The weather is applied again when the distance has drifted more than 1 m from what
            // ApplyStorm last used.
            bool changed = Mathf.Abs(offset.magnitude - WeatherStorms.currentStormDistance) > 1f;
            if (summonedEye != null)
            {
                offset.y = 0f;
                // Clearness aims at where the viewer's horizontal distance lies between outer and
                // inner: outer 3000 and inner 1000 at 2000 give 0.5.
                float target = Mathf.InverseLerp(eyeClearOuter, eyeClearInner, offset.magnitude);
                // It moves at most elapsed / 1.5 per check, with elapsed capped at
                // maximumDeltaTime, so 0 to 1 takes about 1.5 s.
                float clearness = Mathf.MoveTowards(eyeClearness, target,
                    Mathf.Min(elapsed, Time.maximumDeltaTime) / EyeOpenSeconds);
                if (clearness != eyeClearness)
                {
                    eyeClearness = clearness;
                    eyeClearnessField.SetValue(summonedEye, clearness);
                    changed = true;
                }
            }
            if (changed) ApplySummonedWeather();
        }

        private Transform StormDistanceOrigin(WeatherStorms weatherStorms)
        {
            // The same origin ApplySummonedWeather measures from, so distances agree.
            Transform player = weatherStorms != null ? StormPlayerField?.GetValue(weatherStorms) as Transform : null;
            return player != null ? player : controller.CenterEye;
        }

        // The blended set shares its sky materials with the region's clear
        // weather; own copies keep the storm's sky from changing the clear one.
        private void OwnBlendSky(WeatherStorms weatherStorms)
        {
            WeatherSet blended = BlendedSetField.GetValue(weatherStorms) as WeatherSet;
            WeatherSet clear = weather.currentRegion != null ? weather.currentRegion.clearWeather : null;
            // Only acts while the blended set still uses the clear set's day sky; once the copies
            // are in place this returns early.
            if (blended == null || clear == null || blended.dayPalette.skyMaterial != clear.dayPalette.skyMaterial) return;
            if (ownDaySky == null)
            {
                // First time: the set and its original materials are recorded for PutStormBack,
                // and copies are made.
                skySet = blended;
                savedDaySky = blended.dayPalette.skyMaterial;
                savedDawnSky = blended.dawnPalette.skyMaterial;
                ownDaySky = new Material(savedDaySky);
                ownDawnSky = new Material(savedDawnSky);
            }
            else
            {
                // Later, when the shared material is back, its current properties are copied into
                // the owned copies before they replace it again.
                ownDaySky.CopyPropertiesFromMaterial(blended.dayPalette.skyMaterial);
                ownDawnSky.CopyPropertiesFromMaterial(blended.dawnPalette.skyMaterial);
            }
            blended.dayPalette.skyMaterial = ownDaySky;
            blended.dawnPalette.skyMaterial = ownDawnSky;
        }

        private void Strike()
        {
            // Needs a summoned storm, its lightning and the reflected strike method.
            if (summoned == null || lightning == null || LightningStrikeMethod == null) return;
            // Earlier bolts are cleared and the light turned off, so a lit light afterwards means
            // this strike lit it.
            for (int i = 0; i < boltSystems.Length; i++) boltSystems[i].Clear(false);
            Light light = lightning.GetComponent<Light>();
            if (light != null) light.enabled = false;
            strikeLight = null;
            LightningStrikeMethod.Invoke(lightning, null);
            // When the strike doesn't light the light, no flash is tracked and no hold is set.
            if (light == null || !light.enabled) return;
            strikeLight = light;
            // Bolts are played and paused HoldAge seconds later in HoldBolts.
            for (int i = 0; i < boltSystems.Length; i++) boltSystems[i].Play(false);
            strikeTime = Time.unscaledTime;
            boltHoldEnd = strikeTime + HoldAge;
        }

        // The bolt is frozen at its brightest so it stays in the picture.
        private void HoldBolts()
        {
            // The timer is pinned at the time since the strike, capped at HoldAge, so the light
            // stays at that point of its curve.
            if (lightning != null)
                LightTimerField?.SetValue(lightning, Mathf.Min(Time.unscaledTime - strikeTime, HoldAge));
            // Once HoldAge has passed the bolts are paused once, and clearing boltHoldEnd stops
            // further calls.
            if (Time.unscaledTime < boltHoldEnd) return;
            for (int i = 0; i < boltSystems.Length; i++)
            {
                if (boltSystems[i] != null && !boltSystems[i].isPaused) boltSystems[i].Pause(false);
            }
            boltHoldEnd = 0f;
        }

        private void ApplyFlash()
        {
            // The light's intensity is overridden only once its slider is set.
            if (flashLight.Set) strikeLight.intensity = flashLight.Value;
            // Multiplier 1 means no scaling, so any earlier scaling is undone.
            if (flashSky != 1f) ScaleSky();
            else if (skyScaled) RestoreSky();
        }

        private void ScaleSky()
        {
            // A skybox scaled before that is no longer shown is put back first, with the colours,
            // which are then scaled again from their bases.
            if (scaledSky != null && scaledSky != RenderSettings.skybox) RestoreSky();
            // The four colours are scaled through ScaledColour so each keeps its own base.
            RenderSettings.ambientLight = ScaledColour(0, RenderSettings.ambientLight);
            RenderSettings.ambientEquatorColor = ScaledColour(1, RenderSettings.ambientEquatorColor);
            RenderSettings.ambientGroundColor = ScaledColour(2, RenderSettings.ambientGroundColor);
            RenderSettings.fogColor = ScaledColour(3, RenderSettings.fogColor);
            Material sky = RenderSettings.skybox;
            if (sky != null && sky.HasProperty(ExposureId))
            {
                float exposureNow = sky.GetFloat(ExposureId);
                // The base exposure is read again when not yet scaled, when the skybox changed, or
                // when the game wrote a new value: base 1.2 with multiplier 2 writes 2.4, and
                // reading 2.4 next frame keeps 1.2 as base.
                if (!skyScaled || sky != scaledSky || exposureNow != exposureWritten) exposureBase = exposureNow;
                scaledSky = sky;
                exposureWritten = exposureBase * flashSky;
                sky.SetFloat(ExposureId, exposureWritten);
            }
            skyScaled = true;
        }

        // A colour the game has changed since it was last scaled is taken as
        // the new base.
        private Color ScaledColour(int index, Color current)
        {
            // Comparing with what was last written keeps the multiplier from compounding: base 0.2
            // at multiplier 3 writes 0.6 each frame, not 0.6 then 1.8.
            if (!skyScaled || current != skyWritten[index]) skyBase[index] = current;
            skyWritten[index] = skyBase[index] * flashSky;
            return skyWritten[index];
        }

        private void RestoreSky()
        {
            // Only values still equal to what was written are put back, so anything the game
            // changed meanwhile is kept.
            skyScaled = false;
            if (RenderSettings.ambientLight == skyWritten[0]) RenderSettings.ambientLight = skyBase[0];
            if (RenderSettings.ambientEquatorColor == skyWritten[1]) RenderSettings.ambientEquatorColor = skyBase[1];
            if (RenderSettings.ambientGroundColor == skyWritten[2]) RenderSettings.ambientGroundColor = skyBase[2];
            if (RenderSettings.fogColor == skyWritten[3]) RenderSettings.fogColor = skyBase[3];
            if (scaledSky != null && scaledSky.GetFloat(ExposureId) == exposureWritten)
                scaledSky.SetFloat(ExposureId, exposureBase);
            scaledSky = null;
        }

        private void ReleaseStorm()
        {
            // Undoes TakeStorm; without a summoned storm it does nothing.
            if (summoned == null) return;
            summoned.transform.localPosition = summonedLocalPosition;
            summoned.active = summonedActive;
            // Each system gets its time mode back; bolts are stopped and cleared, and other
            // systems are cleared only if they were pre-filled.
            for (int i = 0; i < summonedSystems.Length; i++)
            {
                ParticleSystem system = summonedSystems[i];
                if (system == null) continue;
                ParticleSystem.MainModule main = system.main;
                main.useUnscaledTime = summonedUnscaled[i];
                if (IsBolt(system)) system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                else if (summonedFilled) system.Clear(false);
            }
            if (summonedCloud != null)
            {
                ParticleSystem.EmissionModule emission = summonedCloud.emission;
                emission.enabled = summonedEmitting;
            }
            // The light is turned off and the cooldown restored, so the game's own lightning
            // resumes.
            if (lightning != null)
            {
                Light light = lightning.GetComponent<Light>();
                if (light != null) light.enabled = false;
                if (savedCooldown != null) CooldownField.SetValue(lightning, savedCooldown);
            }
            if (summonedEye != null)
            {
                // The eye's clearness goes back to what it showed before.
                eyeClearnessField.SetValue(summonedEye, savedEyeClearness);
                summonedEye = null;
            }
            // Clearing these ends holds and flashes, and any sky scaling still on is undone.
            summoned = null;
            lightning = null;
            boltHoldEnd = 0f;
            strikeLight = null;
            if (skyScaled) RestoreSky();
        }

        private void PutStormBack()
        {
            // Leaves the summoned state even when called with no storm, as on Close.
            stormSummoned = false;
            ReleaseStorm();
            WeatherStorms weatherStorms = WeatherStorms.instance;
            // The game's storm and distance are restored only if they were saved, then applied
            // again.
            if (gameStormSaved && weatherStorms != null)
            {
                // The original sky materials go back only where the copies are still in place.
                if (skySet != null)
                {
                    if (skySet.dayPalette.skyMaterial == ownDaySky) skySet.dayPalette.skyMaterial = savedDaySky;
                    if (skySet.dawnPalette.skyMaterial == ownDawnSky) skySet.dawnPalette.skyMaterial = savedDawnSky;
                }
                CurrentStormField.SetValue(weatherStorms, savedCurrentStorm);
                WeatherStorms.currentStormDistance = savedStormDistance;
                weatherStorms.ApplyStorm();
            }
            // The copies are destroyed and every sky record cleared, so the next summon starts
            // fresh.
            if (ownDaySky != null)
            {
                Destroy(ownDaySky);
                Destroy(ownDawnSky);
            }
            skySet = null;
            ownDaySky = ownDawnSky = savedDaySky = savedDawnSky = null;
            gameStormSaved = false;
            // With no preset the saved weather comes back; a chosen preset stays in place.
            if (weatherPreset == 0) RestoreWeather();
            // Fog is refreshed in LateUpdate to match.
            weatherFogDirty = true;
        }

        private void RestoreWeather()
        {
            // The saved target and blend are written back, then the saved fog values if the
            // manager exists.
            weather.targetWeatherSet = savedWeatherTarget;
            WeatherLerpField.SetValue(weather, savedWeatherLerp);
            if (VolufogManager.instance != null) RestoreFogValues(VolufogManager.instance);
        }

        private void RestoreFogValues(VolufogManager fog)
        {
            // Slots are read in the order Open saved them.
            fog.sunColorMult = savedFog[0];
            fog.dayDensity = savedFog[1];
            fog.daySaturaion = savedFog[2];
            fog.dayMie = savedFog[3];
            fog.moonColorMult = savedFog[4];
            fog.nightDensity = savedFog[5];
            fog.nightSaturation = savedFog[6];
            fog.nightMie = savedFog[7];
        }

        // The copied profile gets the game's settings with the panel's over them.
        private void ApplyPicture()
        {
            // Without a profile pair there is nothing to write.
            if (photoProfile == null || originalProfile == null) return;
            // Each settings struct is copied fresh from the game's profile every frame, so panel
            // values never accumulate.
            ColorGradingModel.Settings grading = originalProfile.colorGrading.settings;
            // Exposure is added to the game's post exposure; the other values replace the game's
            // when set.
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
            // An effect the game has off is switched on once its intensity slider is set;
            // threshold and softness alone don't switch it on.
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
            DepthOfFieldModel.Settings focus = originalProfile.depthOfField.settings;
            // With depth of field on, the panel's focus and aperture are used with the camera's
            // field of view and the large kernel; otherwise the game's settings pass through.
            if (depthOfField)
            {
                focus.focusDistance = focusDistance;
                focus.aperture = aperture;
                focus.useCameraFov = true;
                focus.kernelSize = DepthOfFieldModel.KernelSize.Large;
            }
            photoProfile.depthOfField.enabled = originalProfile.depthOfField.enabled || depthOfField;
            photoProfile.depthOfField.settings = focus;
            ChromaticAberrationModel.Settings aberration = originalProfile.chromaticAberration.settings;
            aberration.intensity = chromaticAberration.Set ? chromaticAberration.Value : aberration.intensity;
            photoProfile.chromaticAberration.enabled = originalProfile.chromaticAberration.enabled || chromaticAberration.Set;
            photoProfile.chromaticAberration.settings = aberration;
        }

        // Called before depth of field is rendered.
        internal static void BeforeDepthOfField(Camera camera)
        {
            // Only for the main camera, only while open and only with depth of field on.
            if (IsOpen && instance != null && instance.depthOfField && camera == instance.controller.UnityCamera)
                instance.DrawSeaDepth(camera);
        }

        // Draws the sea level into a private copy of the camera's depth and
        // makes that the depth texture for the effect. With focus at centre
        // the depth at the screen centre is read back as well.
        private void DrawSeaDepth(Camera camera)
        {
            // A failed setup is never retried.
            if (seaDepthFailed || !EnsureSeaDepth()) return;
            RenderTexture real = Shader.GetGlobalTexture(CameraDepthTextureId) as RenderTexture;
            // Without a true depth texture nothing is swapped; the warning is logged once.
            if (real == null || real.format != RenderTextureFormat.Depth)
            {
                if (!seaDepthWarned)
                {
                    seaDepthWarned = true;
                    plugin.LogInitializationError(
                        "Photo mode: the camera's depth texture was not found as a depth texture; " +
                        "depth of field blurs the sea as before.");
                }
                return;
            }
            OceanRenderer ocean = OceanRenderer.Instance;
            // A new centre read starts only when none is pending, so at most one readback is in
            // flight.
            bool reading = focusAtCenter && !centerPending;
            // The depth the centre's distance is measured from.
            RenderTexture measured = real;
            seaDepthCommands.Clear();
            if (ocean != null)
            {
                // The private copy is recreated whenever the real texture's size or depth bits
                // change.
                if (privateDepth == null || privateDepth.width != real.width ||
                    privateDepth.height != real.height || privateDepth.depth != real.depth)
                {
                    if (privateDepth != null) { privateDepth.Release(); Destroy(privateDepth); }
                    privateDepth = new RenderTexture(real.width, real.height, real.depth, RenderTextureFormat.Depth);
                    privateDepth.name = "freecam photo depth";
                    privateDepth.hideFlags = HideFlags.HideAndDontSave;
                }
                if (!privateDepth.IsCreated()) privateDepth.Create();
                if (realDepth != real) realDepth = real;
                Vector3 eye = camera.transform.position;
                float far = camera.farClipPlane;
                measured = privateDepth;
                // The real depth is copied first, then the sea plane is drawn into the copy with
                // LessEqual testing, so only sea nearer than what is there writes depth.
                seaDepthCommands.CopyTexture(real, privateDepth);
                seaDepthCommands.SetRenderTarget(privateDepth);
                seaDepthCommands.SetViewProjectionMatrices(camera.worldToCameraMatrix, camera.projectionMatrix);
                // The unit quad is centred under the eye at sea level and scaled by the far clip,
                // so it reaches the far plane in every horizontal direction.
                seaDepthCommands.DrawMesh(seaPlane,
                    Matrix4x4.TRS(new Vector3(eye.x, ocean.SeaLevel, eye.z), Quaternion.identity,
                        new Vector3(far, 1f, far)),
                    seaDepthMaterial, 0, 0);
                // The copy becomes the global depth texture until AfterDepthOfField puts the real
                // one back.
                seaDepthCommands.SetGlobalTexture(CameraDepthTextureId, privateDepth);
            }
            if (reading)
            {
                // The blit into the 1×1 target samples the middle of the measured depth.
                seaDepthCommands.Blit(measured, centerDepth, depthReader, 0);
            }
            // The push and pop keep the GL matrices as they were around the buffer's view and
            // projection change.
            GL.PushMatrix();
            Graphics.ExecuteCommandBuffer(seaDepthCommands);
            GL.PopMatrix();
            // Marks the swap only when the sea was drawn, so AfterDepthOfField restores only then.
            depthSwapped = ocean != null;
            if (reading)
            {
                // The far clip is kept with the request, since the result is a 0..1 fraction of
                // it.
                centerRequest = AsyncGPUReadback.Request(centerDepth);
                centerPending = true;
                centerFarClip = camera.farClipPlane;
            }
        }

        // Puts the real depth texture back once depth of field is done.
        internal static void AfterDepthOfField()
        {
            if (instance != null && instance.depthSwapped)
            {
                // Cleared first, so the real texture is put back once per swap.
                instance.depthSwapped = false;
                Shader.SetGlobalTexture(CameraDepthTextureId, instance.realDepth);
            }
        }

        private bool EnsureSeaDepth()
        {
            // Built once, on the first frame depth of field is drawn.
            if (seaDepthCommands != null) return true;
            Shader colored = Shader.Find("Hidden/Internal-Colored");
            Shader debugView = Shader.Find("Hidden/Post FX/Builtin Debug Views");
            // Needs both shaders, asynchronous readback, float render textures and texture
            // copying; otherwise a message is logged and sea depth is off for good.
            if (colored == null || debugView == null || !SystemInfo.supportsAsyncGPUReadback ||
                !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat) ||
                SystemInfo.copyTextureSupport == CopyTextureSupport.None)
            {
                seaDepthFailed = true;
                plugin.LogInitializationError(
                    "Photo mode: a shader or GPU feature depth of field needs on the sea is missing; it blurs the sea as before.");
                return false;
            }
            // The sea plane writes depth where it is nearer than what is there.
            seaDepthMaterial = new Material(colored);
            seaDepthMaterial.name = "freecam photo sea depth";
            seaDepthMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Writes depth with LessEqual testing, no culling and opaque blending.
            seaDepthMaterial.SetInt("_ZWrite", 1);
            seaDepthMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
            seaDepthMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            seaDepthMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            seaDepthMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            // Reads the depth as a linear 0..1 value, unscaled and unoffset.
            depthReader = new Material(debugView);
            depthReader.name = "freecam photo center depth";
            depthReader.hideFlags = HideFlags.HideAndDontSave;
            // Depth scale 1 and an identity texture transform on depthReader.
            depthReader.SetFloat(DepthScaleId, 1f);
            depthReader.SetVector(DepthTextureScaleId, new Vector4(1f, 1f, 0f, 0f));
            seaPlane = new Mesh();
            seaPlane.name = "freecam photo sea plane";
            seaPlane.hideFlags = HideFlags.HideAndDontSave;
            // A flat square from -1 to 1 in x and z, scaled up when drawn.
            seaPlane.vertices = new[]
            {
                new Vector3(-1f, 0f, -1f), new Vector3(-1f, 0f, 1f),
                new Vector3(1f, 0f, 1f), new Vector3(1f, 0f, -1f)
            };
            seaPlane.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            // One linear float texel, read back as the centre depth.
            centerDepth = new RenderTexture(1, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
            centerDepth.name = "freecam photo center depth";
            centerDepth.hideFlags = HideFlags.HideAndDontSave;
            centerDepth.Create();
            // Reused each frame, cleared before it is filled.
            seaDepthCommands = new CommandBuffer { name = "freecam photo sea depth" };
            return true;
        }

        // The centre's depth as a distance in metres. In linear colour space
        // the value read back went through the gamma-to-linear curve, which is
        // undone here with a few Newton steps.
        private float CenterFocus(float value)
        {
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                // Starts from the gamma value and refines it.
                float g = Mathf.LinearToGammaSpace(value);
                for (int i = 0; i < 3; i++)
                {
                    // f is the cubic curve minus the value read, and the divisor is its
                    // derivative, so each step is a Newton step toward the gamma value the curve
                    // maps to it.
                    float f = ((0.305306011f * g + 0.6821711f) * g + 0.0125228781f) * g - value;
                    g -= f / ((0.91591803f * g + 1.3643422f) * g + 0.0125228781f);
                }
                value = g;
            }
            // The 0..1 depth times the far clip gives metres, kept within the slider's range: 0.01
            // with a far clip of 1000 gives 10 m.
            return Mathf.Clamp(value * centerFarClip, MinimumFocusDistance, MaximumFocusDistance);
        }

        // Scales the volumetric fog's density from what it was when the panel
        // opened.
        private void SetVolumetricFog(float factor)
        {
            VolufogManager manager = VolufogManager.instance;
            if (manager != null)
            {
                // A factor of 1.5 makes both multipliers 1.5 times what they were at opening, not
                // 1.5 times their current value.
                manager.dayDensityMult = savedDayFogMult * factor;
                manager.nightDensityMult = savedNightFogMult * factor;
            }
        }

        // With the free camera on, its own zoom is set.
        private void SetFieldOfView(float fieldOfView)
        {
            // Otherwise the camera's field of view is set directly.
            if (FreeCameraController.IsFreeCameraOn) controller.SetZoom(fieldOfView);
            else if (controller.UnityCamera != null) controller.UnityCamera.fieldOfView = fieldOfView;
        }

        // Hides the panel and the HUD and locks the cursor.
        private void SetUiHidden(bool hidden)
        {
            // The panel stays built but is skipped in Update while hidden; ESC calls this with
            // false.
            uiHidden = hidden;
            SetHudHidden(hidden);
            Cursor.lockState = hidden ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !hidden;
        }

        // The HUD: the UI camera's culling mask and the renderers of the
        // crosshair, look prompts and notifications, each switched back to
        // what it was rather than forced on.
        private void SetHudHidden(bool hidden)
        {
            // A repeated call changes nothing, so saved states aren't overwritten by hiding twice.
            if (hidden == hudHidden) return;
            hudHidden = hidden;
            if (hidden)
            {
                if (uiCamera != null)
                {
                    savedUiCullingMask = uiCamera.cullingMask;
                    // A culling mask of 0 draws nothing on the UI camera.
                    uiCamera.cullingMask = 0;
                }
                // The renderers are gathered at hide time, with each one's state saved before it
                // is turned off.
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
                // Each renderer gets back the state it had; destroyed ones are skipped.
                if (uiCamera != null) uiCamera.cullingMask = savedUiCullingMask;
                for (int i = 0; i < hudRenderers.Length; i++)
                {
                    if (hudRenderers[i] != null) hudRenderers[i].enabled = savedHudRendererStates[i];
                }
                hudRenderers = null;
                savedHudRendererStates = null;
            }
        }

        private static Renderer[] CollectHudRenderers()
        {
            // Missing roots are skipped; inactive children are included.
            GameObject[] roots =
            {
                Refs.mouseCrosshair,
                GameObject.Find("look UI"),
                MoneyNotification.instance != null ? MoneyNotification.instance.gameObject : null,
                BuyItemUI.instance != null ? BuyItemUI.instance.gameObject : null,
            };
            List<Renderer> collected = new List<Renderer>();
            for (int i = 0; i < roots.Length; i++)
            {
                if (roots[i] != null)
                    collected.AddRange(roots[i].GetComponentsInChildren<Renderer>(true));
            }
            return collected.ToArray();
        }

        // The body Player Model shows, when that mod is loaded.
        private static GameObject FindPlayerBody()
        {
            // The other mod's static Body object, then that object's Instance property; null at
            // any step gives no body.
            object model = playerModelBody?.GetValue(null, null);
            PropertyInfo body = model != null ? AccessTools.Property(model.GetType(), "Instance") : null;
            return body?.GetValue(model, null) as GameObject;
        }

        private void SetBodyHidden(bool hidden)
        {
            bodyHidden = hidden;
            // The object is deactivated to hide it; Close reactivates it.
            if (playerBody != null) playerBody.SetActive(!hidden);
        }

        // Asks Player Model to keep the body shown while the free camera is on.
        private void SetBodyForcedVisible(bool visible)
        {
            // Sent only on a change and only when the method was found.
            if (visible == bodyForcedVisible || playerModelForceVisible == null) return;
            bodyForcedVisible = visible;
            playerModelForceVisible.Invoke(null, new object[] { visible });
        }

        /// <summary>
        /// The free camera's maximum zoom when it is on; otherwise the field of view at opening, so
        /// the slider only narrows from the game's view.
        /// </summary>
        private float FieldOfViewMaximum =>
            FreeCameraController.IsFreeCameraOn ? controller.MaximumZoom : savedFieldOfView;

        // What each row starts from with the panel freshly open, and what
        // Reset All puts things back to. A picture setting's own "reset" is the
        // game's number for it rather than this.
        private void ResetControls()
        {
            // A default Setting is unset, so each of these shows and uses the game's value.
            time = fieldOfView = exposure = contrast = saturation = temperature = tint = default;
            bloomIntensity = bloomThreshold = default;
            vignetteIntensity = vignetteSmoothness = default;
            grainIntensity = grainSize = default;
            chromaticAberration = default;
            fogDensity = volumetricFog = default;
            weatherPreset = 0;
            depthOfField = false;
            focusAtCenter = false;
            // Focus starts at 10 m and aperture at f/5.6, storm distance at 8 km straight ahead
            // and no flash scaling.
            focusDistance = 10f;
            aperture = 5.6f;
            showGrid = false;
            stormSummoned = false;
            stormDistance = DefaultStormDistance;
            stormDirection = 0f;
            flashLight = default;
            flashSky = 1f;
        }

        private void ResetAll()
        {
            // Live state is undone first, then the control values are reset.
            if (summoned != null) PutStormBack();
            if (time.Set) ResetTime();
            if (weatherPreset != 0) SetWeatherPreset(0);
            SetVolumetricFog(1f);
            SetFieldOfView(FieldOfViewMaximum);
            if (bodyHidden) SetBodyHidden(false);
            ResetControls();
        }

        // ------------------------------------------------------------------
        // The panel
        // ------------------------------------------------------------------
        // Built once from copies of the game's settings page, parented to the
        // UI camera.
        private bool EnsurePanel()
        {
            if (panelRoot != null) return true;
            // Also needs AutosaveUI for its on and off materials.
            if (uiCamera == null || settingsUi == null || AutosaveUI.instance == null) return false;
            Transform page = settingsUi.transform;
            // Pieces are found on the settings page by path; all must exist, along with the
            // slider's component, or the panel isn't built.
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
            GPButtonSliderVolume slider = parts.Strip != null ? parts.Strip.GetComponent<GPButtonSliderVolume>() : null;
            if (parts.Paper == null || parts.Plate == null || parts.PlateText == null || parts.Mark == null ||
                parts.Label == null || parts.Heading == null || parts.Value == null || slider == null ||
                parts.Bars == null || parts.Arrow == null || AutosaveUI.instance.onMaterial == null ||
                AutosaveUI.instance.offMaterial == null)
            {
                plugin.LogInitializationError("Photo mode: a part of the game's settings page it copies is missing.");
                return false;
            }
            // The checkbox mark's height offset from its box, kept when marks are placed.
            parts.MarkOffset = page.InverseTransformPoint(parts.Mark.position).y -
                page.InverseTransformPoint(parts.Mark.parent.position).y;
            // The bars' distance in from the strip's left edge, in page units.
            parts.BarsInset = page.InverseTransformPoint(parts.Bars.position).x -
                (page.InverseTransformPoint(parts.Strip.position).x - PageScale(parts, parts.Strip).x * 0.5f);
            plateOn = AutosaveUI.instance.onMaterial;
            plateOff = AutosaveUI.instance.offMaterial;
            ink = parts.Label.GetComponent<TextMesh>().color;
            barColour = parts.Bars.GetComponent<TextMesh>().color;
            plateInk = parts.PlateText.GetComponent<TextMesh>().color;
            // The slider's own bar glyph, or a fallback when it has none.
            string bar = string.IsNullOrEmpty(slider.bar) ? "▋" : slider.bar;
            // Built by adding one glyph per step, so barTexts[20] holds twenty.
            for (int i = 0; i <= BarCount; i++)
                barTexts[i] = i == 0 ? string.Empty : barTexts[i - 1] + bar;

            // The root starts inactive until ShowPanel and takes the page's layer so the UI camera
            // draws it.
            GameObject root = new GameObject("freecam photo panel");
            root.SetActive(false);
            root.layer = page.gameObject.layer;
            panelRoot = root.transform;
            panelRoot.SetParent(uiCamera.transform, false);
            hits.Clear();

            // y runs down from 0: the first button row is centred at -0.25, and each half button
            // is (3.04 - 0.28 - 0.05) / 2 = 1.355 wide.
            float y = -(Padding + ButtonRowHeight * 0.5f);
            float buttonWidth = (PanelWidth - 2f * Padding - Gap) * 0.5f;
            AddButton(parts, Part.HideUi, "Hide UI", Padding + buttonWidth * 0.5f, y, buttonWidth);
            AddButton(parts, Part.Leave, "Leave", PanelWidth - Padding - buttonWidth * 0.5f, y, buttonWidth);
            y -= ButtonRowHeight * 0.5f;

            List<SliderRow> rows = new List<SliderRow>();
            AddHeading(parts, "WEATHER", ref y);
            rows.Add(AddSlider(parts, SliderId.Time, "time of day", rows.Count, ref y));
            y -= ButtonRowHeight * 0.5f;
            int presets = WeatherNames.Length;
            // Four presets with three gaps fit in 2.76: (2.76 - 0.15) / 4 = 0.6525 each.
            float presetWidth = (PanelWidth - 2f * Padding - (presets - 1) * Gap) / presets;
            weatherPlates = new Renderer[presets];
            for (int i = 0; i < presets; i++)
            {
                // Index i + 1 matches the preset numbers used in Press and RefreshPanel.
                weatherPlates[i] = AddButton(parts, Part.Weather, WeatherNames[i],
                    Padding + presetWidth * 0.5f + i * (presetWidth + Gap), y, presetWidth, i + 1);
            }
            y -= ButtonRowHeight * 0.5f;
            AddStormRows(parts, buttonWidth, rows, ref y);

            AddHeading(parts, "CAMERA", ref y);
            rows.Add(AddSlider(parts, SliderId.FieldOfView, "field of view", rows.Count, ref y));
            depthOfFieldMark = AddCheckbox(parts, Part.DepthOfField, "depth of field", ref y, out _, out _);
            focusAtCenterMark = AddCheckbox(parts, Part.FocusAtCenter, "focus at center", ref y,
                out focusAtCenterLabel, out focusAtCenterPlate);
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
            // The slider rows are indexed in the order added: time of day, then the storm rows
            // added in AddStormRows, then the rest.
            sliderRows = rows.ToArray();

            AddHeading(parts, "EXTRAS", ref y);
            hideBodyMark = AddCheckbox(parts, Part.HideBody, "hide the player's body", ref y,
                out hideBodyLabel, out hideBodyPlate);
            gridMark = AddCheckbox(parts, Part.Grid, "framing grid", ref y, out _, out _);
            y -= ButtonRowHeight * 0.5f;
            AddButton(parts, Part.ResetAll, "Reset All", PanelWidth * 0.5f, y, buttonWidth);
            y -= RowHeight;
            AddText(parts, parts.Label, "hint", Hint, PanelWidth * 0.5f, y, TextAnchor.UpperCenter, SmallText)
                .alignment = TextAlignment.Center;
            y -= HintHeight + Padding;
            // The total height is known only after every row, so the paper is added last.
            panelHeight = -y;
            AddPaper(parts);
            return true;
        }

        // A part's scale relative to the settings page.
        private static Vector3 PageScale(PanelParts parts, Transform part)
        {
            // The ratio of lossy scales, so a copy under the panel root has the size it had on the
            // page.
            Vector3 pageScale = parts.Page.lossyScale;
            Vector3 partScale = part.lossyScale;
            return new Vector3(partScale.x / pageScale.x, partScale.y / pageScale.y, partScale.z / pageScale.z);
        }

        // A copy of one part of the page without its children, buttons and
        // colliders, placed on the panel.
        private GameObject Copy(PanelParts parts, Transform source, string name, float x, float y, float z)
        {
            GameObject copy = Instantiate(source.gameObject, panelRoot);
            copy.name = name;
            Transform copied = copy.transform;
            // Children are destroyed back to front and at once, so the copy has none when placed.
            for (int i = copied.childCount - 1; i >= 0; i--)
                DestroyImmediate(copied.GetChild(i).gameObject);
            foreach (GoPointerButton button in copy.GetComponents<GoPointerButton>())
                DestroyImmediate(button);
            foreach (Collider collider in copy.GetComponents<Collider>())
                DestroyImmediate(collider);
            Outline outline = copy.GetComponent<Outline>();
            if (outline != null) outline.enabled = false;
            // The rotation relative to the page is kept, since the panel root stands in for the
            // page.
            copied.localRotation = Quaternion.Inverse(parts.Page.rotation) * source.rotation;
            copied.localScale = PageScale(parts, source);
            copied.localPosition = new Vector3(x, y, z);
            copy.SetActive(true);
            return copy;
        }

        private TextMesh AddText(PanelParts parts, Transform source, string name, string text, float x, float y,
            TextAnchor anchor, float size = 1f)
        {
            TextMesh mesh = Copy(parts, source, name, x, y, TextDepth).GetComponent<TextMesh>();
            mesh.anchor = anchor;
            mesh.text = text;
            // size scales the text: 0.85 for the hint, 0.8 for the reset arrow.
            mesh.transform.localScale *= size;
            return mesh;
        }

        private Renderer AddPlate(PanelParts parts, Transform source, string name, float x, float y, float width, float height)
        {
            GameObject plate = Copy(parts, source, name, x, y, 0f);
            Vector3 scale = plate.transform.localScale;
            // The local x and y scale become the given width and height; z keeps the copied depth
            // scale.
            plate.transform.localScale = new Vector3(width, height, scale.z);
            return plate.GetComponent<Renderer>();
        }

        private void AddHit(Part part, int index, float x, float y, float width, float height, Renderer plate)
        {
            // Copy disabled any copied outline; a plate without one gets a new disabled outline
            // for hovering.
            Outline outline = plate.GetComponent<Outline>();
            if (outline == null)
            {
                outline = plate.gameObject.AddComponent<Outline>();
                outline.enabled = false;
            }
            // The area is centred on the given point, in the same panel-local units HandlePointer
            // measures.
            hits.Add(new Hit
            {
                Area = new Rect(x - width * 0.5f, y - height * 0.5f, width, height),
                Part = part,
                Index = index,
                Outline = outline,
            });
        }

        private Renderer AddButton(PanelParts parts, Part part, string text, float x, float y, float width, int index = 0)
        {
            // Named by kind and text; AddStormRows finds a button's text again by the name given
            // here.
            Renderer plate = AddPlate(parts, parts.Plate, (part == Part.Weather ? "weather " : "button ") + text,
                x, y, width, ButtonHeight);
            plate.sharedMaterial = plateOn;
            AddText(parts, parts.PlateText, "text " + text, text, x, y, TextAnchor.MiddleCenter);
            AddHit(part, index, x, y, width, ButtonHeight, plate);
            return plate;
        }

        private void AddHeading(PanelParts parts, string text, ref float y)
        {
            // The heading is centred in its band and y moves down by the full band.
            y -= HeadingHeight * 0.5f;
            AddText(parts, parts.Heading, "heading " + text, text, PanelWidth * 0.5f, y, TextAnchor.MiddleCenter);
            y -= HeadingHeight * 0.5f;
        }

        private TextMesh AddCheckbox(PanelParts parts, Part part, string label, ref float y,
            out TextMesh labelText, out Renderer box)
        {
            // The label ends at LabelRight; the box and its mark sit where a slider's less button
            // would.
            y -= RowHeight * 0.5f;
            labelText = AddText(parts, parts.Label, "label " + label, label, LabelRight, y, TextAnchor.MiddleRight);
            float boxCentre = StepLeft + BoxWidth * 0.5f;
            box = AddPlate(parts, parts.Plate, "checkbox " + label, boxCentre, y, BoxWidth, BoxHeight);
            box.sharedMaterial = plateOn;
            TextMesh mark = AddText(parts, parts.Mark, "mark " + label, string.Empty, boxCentre,
                y + parts.MarkOffset, TextAnchor.MiddleCenter);
            // The hit covers the box only.
            AddHit(part, 0, boxCentre, y, BoxWidth, BoxHeight, box);
            y -= RowHeight * 0.5f;
            return mark;
        }

        private SliderRow AddSlider(PanelParts parts, SliderId id, string label, int index, ref float y)
        {
            y -= RowHeight * 0.5f;
            SliderRow row = new SliderRow { Id = id };
            row.Label = AddText(parts, parts.Label, "label " + label, label, LabelRight, y, TextAnchor.MiddleRight);
            float stripCentre = StripLeft + StripWidth * 0.5f;
            Renderer strip = AddPlate(parts, parts.Strip, "slider " + label, stripCentre, y, StripWidth, StripHeight);
            // The strip is stretched from its page width to StripWidth; the bars' inset and x
            // scale grow by the same factor, so they still fill the strip.
            float stretch = StripWidth / PageScale(parts, parts.Strip).x;
            row.BarsLeft = StripLeft + parts.BarsInset * stretch;
            row.BarsWidth = StripWidth - 2f * parts.BarsInset * stretch;
            row.Bars = AddText(parts, parts.Bars, "bars " + label, string.Empty, row.BarsLeft, y, TextAnchor.MiddleLeft);
            Vector3 barsScale = row.Bars.transform.localScale;
            row.Bars.transform.localScale = new Vector3(barsScale.x * stretch, barsScale.y, barsScale.z);
            row.Value = AddText(parts, parts.Value, "value " + label, string.Empty, ValueRight, y, TextAnchor.MiddleRight);
            // The strip's hit is a full row high, easier to catch than the strip itself.
            AddHit(Part.Slider, index, stripCentre, y, StripWidth, RowHeight, strip);
            row.LessPlate = AddStep(parts, Part.Less, index, "<", "less " + label, StepLeft + StepWidth * 0.5f, y, out row.LessText);
            row.MorePlate = AddStep(parts, Part.More, index, ">", "more " + label, MoreCentre, y, out row.MoreText);
            // Only settings with a game value to return to get a reset button.
            if (HasReset(id))
            {
                row.ResetPlate = AddPlate(parts, parts.Plate, "reset " + label, ResetCentre, y, BoxWidth, BoxHeight);
                row.ResetArrow = AddText(parts, parts.Arrow, "arrow " + label, "↩", ResetCentre, y, TextAnchor.MiddleCenter, 0.8f);
                AddHit(Part.Reset, index, ResetCentre, y, BoxWidth, BoxHeight, row.ResetPlate);
            }
            y -= RowHeight * 0.5f;
            return row;
        }

        private Renderer AddStep(PanelParts parts, Part part, int index, string arrow, string name, float x, float y,
            out TextMesh text)
        {
            Renderer plate = AddPlate(parts, parts.Plate, name, x, y, StepWidth, StepWidth);
            plate.sharedMaterial = plateOn;
            text = AddText(parts, parts.PlateText, "text " + name, arrow, x, y, TextAnchor.MiddleCenter);
            AddHit(part, index, x, y, StepWidth, StepWidth, plate);
            return plate;
        }

        private void AddStormRows(PanelParts parts, float buttonWidth, List<SliderRow> rows, ref float y)
        {
            y -= RowHeight * 0.5f;
            // The name text spans the middle, between step buttons at each edge.
            stormPreviousPlate = AddStep(parts, Part.StormPrevious, 0, "<", "storm previous",
                Padding + StepWidth * 0.5f, y, out _);
            stormNameText = AddText(parts, parts.Label, "storm name", string.Empty, PanelWidth * 0.5f, y,
                TextAnchor.MiddleCenter);
            stormNextPlate = AddStep(parts, Part.StormNext, 0, ">", "storm next",
                PanelWidth - Padding - StepWidth * 0.5f, y, out _);
            y -= RowHeight * 0.5f + ButtonRowHeight * 0.5f;
            summonPlate = AddButton(parts, Part.Summon, "Enable Storm", Padding + buttonWidth * 0.5f, y, buttonWidth);
            lightningPlate = AddButton(parts, Part.Lightning, "Summon Lightning",
                PanelWidth - Padding - buttonWidth * 0.5f, y, buttonWidth);
            // Found by the name AddButton gives its text, so it can be dimmed when lightning is
            // unavailable.
            lightningText = panelRoot.Find("text Summon Lightning").GetComponent<TextMesh>();
            y -= ButtonRowHeight * 0.5f;
            rows.Add(AddSlider(parts, SliderId.StormDistance, "storm distance", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.StormDirection, "storm direction", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.FlashLight, "flash light", rows.Count, ref y));
            rows.Add(AddSlider(parts, SliderId.FlashSky, "flash sky brightness", rows.Count, ref y));
        }

        // The page's background stretched behind the whole panel, lit so it
        // reads the same at any time of day.
        private void AddPaper(PanelParts parts)
        {
            float width = PanelWidth + 2f * PaperMargin;
            float height = panelHeight + 2f * PaperMargin;
            // The area the pointer must be in for mouseOverPanel, margin included.
            paperArea = new Rect(-PaperMargin, -panelHeight - PaperMargin, width, height);
            GameObject paper = Copy(parts, parts.Paper, "paper", 0f, 0f, 0f);
            Bounds bounds = paper.GetComponent<MeshFilter>().sharedMesh.bounds;
            Transform paperTransform = paper.transform;
            Vector3 scale = paperTransform.localScale;
            // Scaled by the mesh's bounds to span the paper's width and height, then shifted so
            // the bounds' centre lands on the panel's centre, behind everything at PaperDepth.
            paperTransform.localScale = new Vector3(width / bounds.size.x, height / bounds.size.y, scale.z);
            Vector3 centre = new Vector3(PanelWidth * 0.5f, -panelHeight * 0.5f, PaperDepth);
            paperTransform.localPosition = centre - paperTransform.localRotation * Vector3.Scale(bounds.center, paperTransform.localScale);
            Renderer renderer = paper.GetComponent<Renderer>();
            Material material = new Material(renderer.sharedMaterial);
            material.name = "freecam photo panel paper";
            // A black base colour with the texture as emission shows the paper at a fixed
            // brightness.
            material.SetTexture("_EmissionMap", material.mainTexture);
            material.SetColor("_EmissionColor", PaperEmission);
            material.EnableKeyword("_EMISSION");
            material.color = Color.black;
            renderer.sharedMaterial = material;
        }

        private void ShowPanel()
        {
            // Placed after activation, since layout reads the current screen and camera.
            panelRoot.gameObject.SetActive(true);
            PlacePanel();
            for (int i = 0; i < sliderRows.Length; i++)
            {
                // NaN never equals a value and -1 matches no state, so the first refresh writes
                // every row and button.
                sliderRows[i].ShownValue = float.NaN;
                sliderRows[i].ShownFraction = float.NaN;
                sliderRows[i].State = -1;
            }
            shownPreset = -1;
            shownChecks = -1;
            shownStorm = -1;
            RefreshPanel();
        }

        private void HidePanel()
        {
            // Hover, drag and repeating steps end, so nothing carries over to the next showing.
            SetHovered(-1);
            dragged = null;
            steppedHit = -1;
            mouseOverPanel = false;
            if (panelRoot != null) panelRoot.gameObject.SetActive(false);
        }

        // In the screen's lower right corner, scaled down to fit its height.
        private void PlacePanel()
        {
            layoutWidth = Screen.width;
            layoutHeight = Screen.height;
            // The view's half height at the panel's distance, from the UI camera's field of view.
            float halfHeight = Mathf.Tan(uiCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * PanelDistance;
            float halfWidth = halfHeight * uiCamera.aspect;
            float margin = halfHeight * ScreenMargin;
            // The page's scale relative to the camera, so the panel starts the size the page would
            // be.
            float pageScale = settingsUi.transform.lossyScale.x / uiCamera.transform.lossyScale.x;
            float paperHeight = panelHeight + 2f * PaperMargin;
            // The smaller of the usual scale and the scale that fits the paper inside the view's
            // height less both margins.
            float scale = pageScale * Mathf.Min(PanelScale, (2f * halfHeight - 2f * margin) / (pageScale * paperHeight));
            panelRoot.localScale = new Vector3(scale, scale, scale);
            panelRoot.localRotation = Quaternion.identity;
            // The paper's right and bottom edges sit one margin in from the lower right corner.
            panelRoot.localPosition = new Vector3(
                halfWidth - margin - (PanelWidth + PaperMargin) * scale,
                -halfHeight + margin + (panelHeight + PaperMargin) * scale,
                PanelDistance);
        }

        private void UpdatePanel()
        {
            // A resolution change moves and rescales the panel.
            if (Screen.width != layoutWidth || Screen.height != layoutHeight) PlacePanel();
            // A left click counts only while the right button isn't held, since the right button
            // is for looking.
            HandlePointer(Input.mousePosition, Input.GetMouseButtonDown(0) && !Input.GetMouseButton(1),
                Input.GetMouseButton(0));
            // Hide UI may have just been pressed, so refreshing is checked again.
            if (IsPanelShown) RefreshPanel();
        }

        private void HandlePointer(Vector2 screenPosition, bool pressed, bool held)
        {
            Ray ray = uiCamera.ScreenPointToRay(screenPosition);
            Plane plane = new Plane(panelRoot.forward, panelRoot.position);
            bool onPlane = plane.Raycast(ray, out float distance);
            // The pointer where it meets the panel's plane, in panel-local units.
            Vector2 point = onPlane ? (Vector2)panelRoot.InverseTransformPoint(ray.GetPoint(distance)) : Vector2.zero;
            // A drag continues while the button is held, even off the panel, and ends on release
            // or off the plane.
            if (dragged != null)
            {
                if (held && onPlane)
                {
                    // The pointer's place along the bars gives the fraction, clamped in
                    // FromFraction.
                    SetSlider(dragged.Id, FromFraction(dragged.Id, (point.x - dragged.BarsLeft) / dragged.BarsWidth));
                    return;
                }
                dragged = null;
            }
            mouseOverPanel = onPlane && paperArea.Contains(point);
            int hit = -1;
            if (mouseOverPanel)
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    // Disabled hits are skipped, so the first enabled area under the pointer wins.
                    if (hits[i].Area.Contains(point) && CanPress(hits[i]))
                    {
                        hit = i;
                        break;
                    }
                }
            }
            SetHovered(hit);
            if (pressed && hit >= 0)
            {
                if (UISoundPlayer.instance != null) UISoundPlayer.instance.PlayUIClickSound();
                Press(hits[hit], point);
                // A held step button repeats after a delay.
                if (hits[hit].Part == Part.Less || hits[hit].Part == Part.More)
                {
                    steppedHit = hit;
                    nextStepTime = Time.unscaledTime + StepRepeatDelay;
                }
            }
            else if (steppedHit >= 0)
            {
                // Repeating stops when the button is released or the pointer leaves that step.
                if (!held || hit != steppedHit)
                {
                    steppedHit = -1;
                }
                else if (Time.unscaledTime >= nextStepTime)
                {
                    nextStepTime = Time.unscaledTime + StepRepeatInterval;
                    Press(hits[hit], point);
                }
            }
        }

        private bool CanPress(Hit hit)
        {
            // Matches what RefreshPanel dims, so a dimmed control can't be pressed.
            switch (hit.Part)
            {
                case Part.HideBody:
                    return playerBody != null;
                case Part.FocusAtCenter:
                    return depthOfField;
                case Part.Slider:
                case Part.Less:
                case Part.More:
                    return RowEnabled(sliderRows[hit.Index].Id);
                case Part.Reset:
                    // A reset works only once the setting has been changed.
                    return SettingOf(sliderRows[hit.Index].Id).Set;
                case Part.StormPrevious:
                case Part.StormNext:
                    return stormNames.Length > 1;
                case Part.Summon:
                    return stormNames.Length != 0;
                case Part.Lightning:
                    return stormSummoned && lightning != null;
                default:
                    return true;
            }
        }

        private void Press(Hit hit, Vector2 point)
        {
            switch (hit.Part)
            {
                case Part.HideUi:
                    SetHovered(-1);
                    SetUiHidden(true);
                    break;
                case Part.Leave:
                    Close(true);
                    break;
                case Part.Weather:
                    // Pressing the lit preset turns presets off.
                    SetWeatherPreset(hit.Index == weatherPreset ? 0 : hit.Index);
                    break;
                case Part.DepthOfField:
                    depthOfField = !depthOfField;
                    break;
                case Part.FocusAtCenter:
                    focusAtCenter = !focusAtCenter;
                    break;
                case Part.HideBody:
                    SetBodyHidden(!bodyHidden);
                    break;
                case Part.Grid:
                    showGrid = !showGrid;
                    break;
                case Part.ResetAll:
                    ResetAll();
                    break;
                case Part.Slider:
                    dragged = sliderRows[hit.Index];
                    SetSlider(dragged.Id, FromFraction(dragged.Id, (point.x - dragged.BarsLeft) / dragged.BarsWidth));
                    break;
                case Part.Reset:
                    ResetSlider(sliderRows[hit.Index].Id);
                    break;
                case Part.Less:
                    StepSlider(sliderRows[hit.Index].Id, -1);
                    break;
                case Part.More:
                    StepSlider(sliderRows[hit.Index].Id, 1);
                    break;
                case Part.StormPrevious:
                    // Wraps around: from index 0 of 3 storms, previous gives 2.
                    stormIndex = (stormIndex + stormNames.Length - 1) % stormNames.Length;
                    ChangeSummonedStorm();
                    break;
                case Part.StormNext:
                    stormIndex = (stormIndex + 1) % stormNames.Length;
                    ChangeSummonedStorm();
                    break;
                case Part.Summon:
                    // The same button summons and puts back.
                    if (stormSummoned) PutStormBack();
                    else SummonStorm();
                    break;
                case Part.Lightning:
                    Strike();
                    break;
            }
        }

        private void SetHovered(int index)
        {
            // Only a change switches outlines and plays the hover sound, so the sound plays once
            // per new hit.
            if (index == hovered) return;
            if (hovered >= 0 && hovered < hits.Count) hits[hovered].Outline.enabled = false;
            hovered = index;
            if (index < 0) return;
            hits[index].Outline.color = 1;
            hits[index].Outline.enabled = true;
            if (UISoundPlayer.instance != null) UISoundPlayer.instance.PlayUISound(UISounds.hover, 0.6f, 1f);
        }

        // Only what has changed since it was last shown is written.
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
                    // The bar count is the fraction rounded to twentieths: 0.47 gives 9 bars.
                    row.Bars.text = barTexts[Mathf.RoundToInt(fraction * BarCount)];
                }
                bool rowEnabled = RowEnabled(row.Id);
                bool resettable = row.ResetPlate != null && SettingOf(row.Id).Set;
                // Bit 1 is enabled and bit 2 resettable; a change in either rewrites the row's
                // colours and materials.
                int state = (rowEnabled ? 1 : 0) | (resettable ? 2 : 0);
                if (state != row.State)
                {
                    row.State = state;
                    row.Label.color = Faded(ink, rowEnabled);
                    row.Value.color = Faded(ink, rowEnabled);
                    row.Bars.color = Faded(barColour, rowEnabled);
                    row.LessPlate.sharedMaterial = row.MorePlate.sharedMaterial = rowEnabled ? plateOn : plateOff;
                    row.LessText.color = row.MoreText.color = Faded(plateInk, rowEnabled);
                    if (row.ResetPlate != null)
                    {
                        row.ResetPlate.sharedMaterial = resettable ? plateOn : plateOff;
                        row.ResetArrow.color = Faded(plateInk, resettable);
                    }
                }
            }
            if (weatherPreset != shownPreset)
            {
                shownPreset = weatherPreset;
                for (int i = 0; i < weatherPlates.Length; i++)
                    weatherPlates[i].sharedMaterial = i + 1 == weatherPreset ? plateOn : plateOff;
            }
            // One bit per checkbox state plus whether a body exists, so any change rewrites all
            // checkbox visuals.
            int checks = (depthOfField ? 1 : 0) | (bodyHidden ? 2 : 0) | (showGrid ? 4 : 0) |
                (playerBody != null ? 8 : 0) | (focusAtCenter ? 16 : 0);
            if (checks != shownChecks)
            {
                shownChecks = checks;
                depthOfFieldMark.text = depthOfField ? "X" : string.Empty;
                focusAtCenterMark.text = focusAtCenter ? "X" : string.Empty;
                focusAtCenterLabel.color = Faded(ink, depthOfField);
                focusAtCenterPlate.sharedMaterial = depthOfField ? plateOn : plateOff;
                hideBodyMark.text = bodyHidden ? "X" : string.Empty;
                gridMark.text = showGrid ? "X" : string.Empty;
                hideBodyLabel.color = Faded(ink, playerBody != null);
                hideBodyPlate.sharedMaterial = playerBody != null ? plateOn : plateOff;
            }
            // -2 with no storms, else the index times two plus the summoned flag, so a change in
            // either redraws the storm row.
            int storm = stormNames.Length == 0 ? -2 : stormIndex * 2 + (stormSummoned ? 1 : 0);
            if (storm != shownStorm)
            {
                shownStorm = storm;
                bool anyStorm = stormNames.Length != 0;
                bool severalStorms = stormNames.Length > 1;
                stormNameText.text = anyStorm ? "storm: " + stormNames[stormIndex] : "no storm";
                stormNameText.color = Faded(ink, anyStorm);
                stormPreviousPlate.sharedMaterial = stormNextPlate.sharedMaterial = severalStorms ? plateOn : plateOff;
                summonPlate.sharedMaterial = stormSummoned ? plateOn : plateOff;
                bool canStrike = stormSummoned && lightning != null;
                lightningPlate.sharedMaterial = canStrike ? plateOn : plateOff;
                lightningText.color = Faded(plateInk, canStrike);
            }
        }

        private static Color Faded(Color colour, bool full)
        {
            // Fades by scaling alpha, keeping the colour.
            return full ? colour : new Color(colour.r, colour.g, colour.b, colour.a * DimAlpha);
        }

        private bool RowEnabled(SliderId id)
        {
            switch (id)
            {
                case SliderId.FocusDistance:
                    // Focus distance is set by hand only with depth of field on and focus at
                    // centre off.
                    return depthOfField && !focusAtCenter;
                case SliderId.Aperture:
                    return depthOfField;
                case SliderId.StormDistance:
                case SliderId.StormDirection:
                case SliderId.FlashLight:
                case SliderId.FlashSky:
                    // Storm and flash rows work only while a storm is summoned.
                    return stormSummoned;
                default:
                    return true;
            }
        }

        private static bool HasReset(SliderId id)
        {
            // These rows keep a plain value with no game default to go back to.
            return id != SliderId.FocusDistance && id != SliderId.Aperture &&
                id != SliderId.StormDistance && id != SliderId.StormDirection && id != SliderId.FlashSky;
        }

        private ref Setting SettingOf(SliderId id)
        {
            // Returns a reference, so callers change the stored field; ids without a Setting fall
            // to time, and callers handle those ids before calling.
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
                case SliderId.FlashLight: return ref flashLight;
                default: return ref time;
            }
        }

        private float ShownValue(SliderId id)
        {
            // Rows without a Setting show their plain value.
            if (id == SliderId.FocusDistance) return focusDistance;
            if (id == SliderId.Aperture) return aperture;
            if (id == SliderId.StormDistance) return stormDistance;
            if (id == SliderId.StormDirection) return stormDirection;
            if (id == SliderId.FlashSky) return flashSky;
            Setting setting = SettingOf(id);
            return setting.Set ? setting.Value : GameValue(id);
        }

        // What the game itself has for a setting the panel hasn't set.
        private float GameValue(SliderId id)
        {
            switch (id)
            {
                case SliderId.Time:
                    return Mathf.Repeat(sun.localTime, 24f);
                case SliderId.FieldOfView:
                    return controller.UnityCamera != null ? controller.UnityCamera.fieldOfView : savedFieldOfView;
                case SliderId.Exposure:
                    return 0f;
                case SliderId.Fog:
                case SliderId.VolumetricFog:
                    return 1f;
                case SliderId.FlashLight:
                    return strikeLight != null ? strikeLight.intensity : 0f;
            }
            // Without a profile the picture rows show 0.
            if (originalProfile == null) return 0f;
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

        private void Range(SliderId id, out float minimum, out float maximum)
        {
            // Minimum is 0 unless set below; the default range is 0 to 1.
            minimum = 0f;
            switch (id)
            {
                case SliderId.Time:
                    maximum = 24f;
                    break;
                case SliderId.FieldOfView:
                    minimum = MinimumFieldOfView;
                    maximum = FieldOfViewMaximum;
                    break;
                case SliderId.FocusDistance:
                    minimum = MinimumFocusDistance;
                    maximum = MaximumFocusDistance;
                    break;
                case SliderId.Aperture:
                    minimum = 1.4f;
                    maximum = 22f;
                    break;
                case SliderId.Exposure:
                    minimum = -2f;
                    maximum = 2f;
                    break;
                case SliderId.Temperature:
                case SliderId.Tint:
                    minimum = -100f;
                    maximum = 100f;
                    break;
                case SliderId.BloomIntensity:
                case SliderId.Fog:
                case SliderId.VolumetricFog:
                    maximum = 3f;
                    break;
                case SliderId.Contrast:
                case SliderId.Saturation:
                case SliderId.BloomThreshold:
                    maximum = 2f;
                    break;
                case SliderId.VignetteSoftness:
                    minimum = 0.01f;
                    maximum = 1f;
                    break;
                case SliderId.GrainSize:
                    minimum = 0.3f;
                    maximum = 3f;
                    break;
                case SliderId.StormDistance:
                    maximum = MaximumStormDistance;
                    break;
                case SliderId.StormDirection:
                    minimum = -180f;
                    maximum = 180f;
                    break;
                case SliderId.FlashLight:
                    maximum = MaximumFlashLight;
                    break;
                case SliderId.FlashSky:
                    minimum = 1f;
                    maximum = MaximumFlashSky;
                    break;
                default:
                    maximum = 1f;
                    break;
            }
        }

        // The focus distance steps by a hundredth of its logarithmic slider.
        private void StepSlider(SliderId id, int direction)
        {
            float value;
            if (id == SliderId.FocusDistance)
            {
                // Focus moves by a hundredth of its log fraction: 10 m sits at 0.575, which rounds
                // to 58, then 59 gives about 11.3 m.
                value = FromFraction(id, (Mathf.Round(Fraction(id, ShownValue(id)) * 100f) + direction) / 100f);
            }
            else
            {
                Range(id, out float minimum, out float maximum);
                float step = StepSize(id);
                // Other rows snap to their step first: exposure 0.34 with step 0.1 rounds to 0.3,
                // then moves to 0.4.
                value = Mathf.Clamp((Mathf.Round(ShownValue(id) / step) + direction) * step, minimum, maximum);
            }
            SetSlider(id, value);
        }

        private static float StepSize(SliderId id)
        {
            switch (id)
            {
                case SliderId.Time:
                    // A twelfth of an hour, five minutes per step.
                    return 1f / 12f;
                case SliderId.FieldOfView:
                case SliderId.Temperature:
                case SliderId.Tint:
                case SliderId.StormDirection:
                    return 1f;
                case SliderId.FlashLight:
                    return 0.5f;
                case SliderId.Aperture:
                case SliderId.Exposure:
                case SliderId.StormDistance:
                case SliderId.FlashSky:
                    return 0.1f;
                default:
                    return 0.01f;
            }
        }

        private float Fraction(SliderId id, float value)
        {
            Range(id, out float minimum, out float maximum);
            // Linear for every row but focus distance.
            if (id != SliderId.FocusDistance) return Mathf.InverseLerp(minimum, maximum, value);
            // Focus uses a log scale, so 0.1 to 300 m spreads evenly by ratio; values below the
            // minimum read as the minimum.
            return Mathf.InverseLerp(Mathf.Log10(minimum), Mathf.Log10(maximum), Mathf.Log10(Mathf.Max(value, minimum)));
        }

        private float FromFraction(SliderId id, float fraction)
        {
            Range(id, out float minimum, out float maximum);
            // Fractions past either end are clamped, so dragging off the strip stops at its
            // limits.
            fraction = Mathf.Clamp01(fraction);
            if (id != SliderId.FocusDistance) return Mathf.Lerp(minimum, maximum, fraction);
            return Mathf.Pow(10f, Mathf.Lerp(Mathf.Log10(minimum), Mathf.Log10(maximum), fraction));
        }

        private void SetSlider(SliderId id, float value)
        {
            // Focus, aperture and flash sky are plain fields and take effect in LateUpdate.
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
            if (id == SliderId.StormDistance || id == SliderId.StormDirection)
            {
                // An unchanged storm value is ignored, so a drag that doesn't move the value
                // doesn't move the storm.
                if (value == (id == SliderId.StormDistance ? stormDistance : stormDirection)) return;
                if (id == SliderId.StormDistance) stormDistance = value;
                else stormDirection = value;
                if (summoned != null) MoveStorm();
                return;
            }
            if (id == SliderId.FlashSky)
            {
                flashSky = value;
                return;
            }
            // Other rows become set and may act at once through ApplySetting.
            ref Setting setting = ref SettingOf(id);
            setting.Set = true;
            setting.Value = value;
            ApplySetting(id, setting);
        }

        private void ResetSlider(SliderId id)
        {
            ref Setting setting = ref SettingOf(id);
            // The default is unset, so the game's value shows again and ApplySetting restores it.
            setting = default;
            ApplySetting(id, setting);
        }

        // The settings that act at once rather than through LateUpdate.
        private void ApplySetting(SliderId id, Setting setting)
        {
            // Time, field of view and volumetric fog act at once; the rest are read each frame.
            switch (id)
            {
                case SliderId.Time:
                    if (setting.Set) SetLocalTime(setting.Value);
                    else ResetTime();
                    break;
                case SliderId.FieldOfView:
                    SetFieldOfView(setting.Set ? setting.Value : FieldOfViewMaximum);
                    break;
                case SliderId.VolumetricFog:
                    SetVolumetricFog(setting.Set ? setting.Value : 1f);
                    break;
            }
        }

        private static string Format(SliderId id, float value)
        {
            switch (id)
            {
                case SliderId.Time:
                    return FormatTime(value);
                case SliderId.FieldOfView:
                    return value.ToString("0");
                case SliderId.FocusDistance:
                    return value.ToString(value < 10f ? "0.0" : "0") + " m";
                case SliderId.Aperture:
                    return "f/" + value.ToString("0.0");
                case SliderId.Exposure:
                    return value.ToString("+0.0;-0.0;0.0");
                case SliderId.Temperature:
                case SliderId.Tint:
                    return value.ToString("0");
                case SliderId.Fog:
                case SliderId.VolumetricFog:
                    return "x" + value.ToString("0.00");
                case SliderId.StormDistance:
                    return value.ToString("0.0") + " km";
                case SliderId.StormDirection:
                    return value.ToString("+0;-0;0") + "°";
                case SliderId.FlashLight:
                    return value.ToString("0.0");
                case SliderId.FlashSky:
                    return "x" + value.ToString("0.0");
                default:
                    return value.ToString("0.00");
            }
        }

        private static string FormatTime(float hours)
        {
            // Minutes wrapped into a day: 23.999 h rounds to 1440 and shows 00:00, and -0.5 h
            // gives -30 then 1410, 23:30.
            int minutes = Mathf.RoundToInt(hours * 60f) % 1440;
            if (minutes < 0) minutes += 1440;
            return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
        }

        // The rule-of-thirds grid.
        private void OnGUI()
        {
            // Drawn only on repaint and while the panel is shown, so Hide UI also hides the grid.
            if (!showGrid || !IsPanelShown || Event.current.type != EventType.Repaint) return;
            float width = Screen.width;
            float height = Screen.height;
            // One pixel per 1080 rows of screen, at least one: 2160 gives 2.
            float thickness = Mathf.Max(1f, Mathf.Round(height / 1080f));
            Color savedColour = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.45f);
            // Two vertical and two horizontal lines at thirds, drawn in translucent white.
            for (int i = 1; i < 3; i++)
            {
                GUI.DrawTexture(new Rect(width * i / 3f, 0f, thickness, height), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(0f, height * i / 3f, width, thickness), Texture2D.whiteTexture);
            }
            GUI.color = savedColour;
        }

        /// <summary>
        /// One slider's objects and column positions, plus the value, fraction and state last shown
        /// so RefreshPanel writes only what changed.
        /// </summary>
        private sealed class SliderRow
        {
            public SliderId Id;
            public TextMesh Label;
            public TextMesh Bars;
            public TextMesh Value;
            public Renderer ResetPlate;
            public TextMesh ResetArrow;
            public Renderer LessPlate;
            public TextMesh LessText;
            public Renderer MorePlate;
            public TextMesh MoreText;
            public float BarsLeft;
            public float BarsWidth;
            public float ShownValue;
            public float ShownFraction;
            public int State;
        }

        // The parts of the game's settings page the panel is copied from.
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
        /// One clickable area: its rectangle in panel-local units, what it does, which row or
        /// preset it belongs to, and the outline lit on hover.
        /// </summary>
        private struct Hit
        {
            public Rect Area;
            public Part Part;
            public int Index;
            public Outline Outline;
        }

        /// <summary>
        /// What a hit does when pressed, chosen in Press.
        /// </summary>
        private enum Part
        {
            HideUi,
            Leave,
            Weather,
            DepthOfField,
            FocusAtCenter,
            HideBody,
            Grid,
            ResetAll,
            Slider,
            Reset,
            Less,
            More,
            StormPrevious,
            StormNext,
            Summon,
            Lightning,
        }

        /// <summary>
        /// An override: unset means the game's value applies.
        /// </summary>
        private struct Setting
        {
            public bool Set;
            public float Value;
        }

        /// <summary>
        /// Identifies a slider row; Range, StepSize, Format and the setters choose by it.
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
            StormDistance,
            StormDirection,
            FlashLight,
            FlashSky,
        }
    }
}
