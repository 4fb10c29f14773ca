/*
 * Stand-in for the game's scene, built in code by one call: the player's view with its cameras,
 * the pause menu with its settings page, the sun, weather, volumetric fog, storms, ocean, HUD and
 * a button in the world.
 */
using Crest;
using UnityEngine;
using UnityEngine.PostProcessing;

public static class GameScene
{
    private const int UiLayer = 5;
    private static readonly Color Ink = new Color(0.2f, 0.15f, 0.1f);
    private static readonly Color BarInk = new Color(0.35f, 0.25f, 0.15f);
    private static readonly Color PlateInk = new Color(0.95f, 0.9f, 0.8f);
    private static Mesh quad;

    /// <summary>
    /// Builds the scene with the game in play, not paused.
    /// </summary>
    public static void Build()
    {
        quad = new Mesh { name = "Quad" };
        quad.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
        };
        quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        GameState.playing = true;

        GameObject view = new GameObject("player view") { tag = "MainCamera" };
        view.transform.position = new Vector3(0f, 2f, 0f);
        Camera main = view.AddComponent<Camera>();
        main.fieldOfView = 65f;
        main.cullingMask = ~(1 << UiLayer);
        main.depthTextureMode = DepthTextureMode.Depth;
        view.AddComponent<PostProcessingBehaviour>().profile = Profile();
        view.AddComponent<GoPointer>();
        Camera ui = Child(view.transform, "UI camera", Vector3.zero).AddComponent<Camera>();
        ui.cullingMask = 1 << UiLayer;
        ui.depth = 1f;

        Refs.shiftingWorld = new GameObject("shifting world").transform;
        new GameObject("ocean").AddComponent<OceanRenderer>();
        // A button in the world that counts its clicks, on screen where the photo panel sits.
        GameObject target = Plate(null, "world button", null, Vector3.zero, new Vector3(2f, 2f, 2f), true);
        target.transform.position = main.ScreenPointToRay(new Vector3(Screen.width * 0.85f, Screen.height * 0.5f)).GetPoint(20f);
        target.AddComponent<GoPointerButton>();

        Region region = BuildRegion();
        GameObject sun = new GameObject("sun");
        sun.AddComponent<Light>();
        Sun sunScript = sun.AddComponent<Sun>();
        sunScript.globalTime = 10f;
        sunScript.localTime = sunScript.globalTime + region.timeOffset;
        sunScript.dummySun = Child(sun.transform, "dummy sun", new Vector3(0f, 1000f, 0f)).transform;
        sun.AddComponent<SunlightNightIntensity>();

        GameObject weather = new GameObject("weather");
        foreach (string system in new[] { "upper clouds", "lower clouds", "rain", "outer rain", "rain splash" })
            Particles(weather.transform, system, true, true);
        ParticleSystem.MainModule splash = weather.transform.Find("rain splash").GetComponent<ParticleSystem>().main;
        splash.useUnscaledTime = true;
        Weather weatherScript = weather.AddComponent<Weather>();
        weatherScript.currentRegion = region;
        weatherScript.currentWeatherSet = region.cloudyWeather;
        weatherScript.targetWeatherSet = region.clearWeather;
        new GameObject("volumetric fog").AddComponent<VolufogManager>().ApplySet(region.clearVolufog);

        GameObject storms = new GameObject("storms");
        Storm(storms.transform, "wandering storm 1", new Vector3(20000f, 600f, 25000f), false);
        Storm(storms.transform, "wandering storm 2", new Vector3(-6000f, 600f, 12000f), true);
        storms.AddComponent<WeatherStorms>();

        BuildHud(ui.transform);
        BuildMenu(ui);
    }

    private static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        if (parent != null)
        {
            child.layer = parent.gameObject.layer;
            child.transform.SetParent(parent, false);
        }
        child.transform.localPosition = localPosition;
        return child;
    }

    private static GameObject Plate(Transform parent, string name, Material material, Vector3 localPosition, Vector3 scale, bool collider)
    {
        GameObject plate = Child(parent, name, localPosition);
        plate.transform.localScale = scale;
        plate.AddComponent<MeshFilter>().sharedMesh = quad;
        plate.AddComponent<MeshRenderer>().sharedMaterial = material;
        if (collider) plate.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
        return plate;
    }

    private static TextMesh Text(Transform parent, string name, string text, Color colour, Vector3 localPosition)
    {
        GameObject holder = Child(parent, name, localPosition);
        holder.AddComponent<MeshRenderer>();
        TextMesh mesh = holder.AddComponent<TextMesh>();
        mesh.text = text;
        mesh.color = colour;
        return mesh;
    }

    private static ParticleSystem Particles(Transform parent, string name, bool playing, bool emitting)
    {
        ParticleSystem system = Child(parent, name, Vector3.zero).AddComponent<ParticleSystem>();
        ParticleSystem.EmissionModule emission = system.emission;
        emission.enabled = emitting;
        if (!playing) system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        return system;
    }

    private static Material Sky(string name, float exposure)
    {
        Material sky = new Material(Shader.Find("Skybox/Procedural")) { name = name };
        sky.SetFloat("_Exposure", exposure);
        return sky;
    }

    private static WeatherSet Set(string name, float fogDensity, float light, float dayExposure)
    {
        WeatherSet set = new WeatherSet
        {
            fogDensity = fogDensity,
            ambientLight = new Color(light, light, light * 1.1f),
            equatorColor = new Color(light * 0.9f, light * 0.9f, light),
            groundColor = new Color(light * 0.4f, light * 0.4f, light * 0.4f),
            fogColor = new Color(light, light * 1.05f, light * 1.1f),
        };
        set.dayPalette.skyMaterial = Sky(name + " day sky", dayExposure);
        set.dawnPalette.skyMaterial = Sky(name + " dawn sky", dayExposure * 0.8f);
        return set;
    }

    private static VolufogSet Fog(float density)
    {
        return new VolufogSet
        {
            sunColorMult = 1f, dayDensity = density, daySaturaion = 1f, dayMie = 0.5f,
            moonColorMult = 0.5f, nightDensity = density * 1.5f, nightSaturation = 0.8f, nightMie = 0.4f,
        };
    }

    private static Region BuildRegion()
    {
        return new Region
        {
            timeOffset = 2f,
            clearWeather = Set("clear", 0.002f, 0.7f, 1.3f),
            cloudyWeather = Set("cloudy", 0.004f, 0.55f, 1f),
            rainWeather = Set("rain", 0.008f, 0.4f, 0.8f),
            stormWeather = Set("storm", 0.016f, 0.25f, 0.5f),
            clearVolufog = Fog(0.2f),
            cloudyVolufog = Fog(0.35f),
            rainVolufog = Fog(0.5f),
            stormVolufog = Fog(0.8f),
        };
    }

    // A storm far out, its clouds not emitting; with lightning, a flash light and bolts.
    private static void Storm(Transform parent, string name, Vector3 position, bool lightning)
    {
        GameObject storm = Child(parent, name, position);
        Particles(storm.transform, "bottom clouds", true, false);
        Particles(storm.transform, "rain", true, true);
        if (lightning)
        {
            GameObject flash = Child(storm.transform, "lightning", Vector3.zero);
            flash.AddComponent<Light>().enabled = false;
            Particles(flash.transform, "lightning bolt 1", false, true);
            Particles(flash.transform, "lightning bolt 2", false, true);
            flash.AddComponent<WanderingStormLightning>();
        }
        storm.AddComponent<WanderingStorm>();
    }

    private static PostProcessingProfile Profile()
    {
        PostProcessingProfile profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        profile.name = "game profile";
        profile.colorGrading.enabled = true;
        profile.colorGrading.settings = new ColorGradingModel.Settings
        {
            basic = new ColorGradingModel.BasicSettings { postExposure = 0.5f, contrast = 1.1f, saturation = 1.05f, temperature = 5f },
        };
        profile.bloom.enabled = true;
        profile.bloom.settings = new BloomModel.Settings { bloom = new BloomModel.BloomSettings { intensity = 0.8f, threshold = 1.1f } };
        profile.vignette.settings = new VignetteModel.Settings { intensity = 0.3f, smoothness = 0.4f };
        profile.grain.settings = new GrainModel.Settings { intensity = 0.2f, size = 1f };
        profile.depthOfField.settings = new DepthOfFieldModel.Settings
        {
            focusDistance = 5f, aperture = 4f, kernelSize = DepthOfFieldModel.KernelSize.Medium,
        };
        profile.chromaticAberration.settings = new ChromaticAberrationModel.Settings { intensity = 0.1f };
        return profile;
    }

    // The crosshair, look prompt, money notification and buy-item panel; the last is not showing.
    private static void BuildHud(Transform ui)
    {
        GameObject hud = Child(ui, "hud", new Vector3(0f, 0f, 1f));
        hud.layer = UiLayer;
        Refs.mouseCrosshair = Plate(hud.transform, "crosshair", null, Vector3.zero, new Vector3(0.01f, 0.01f, 1f), false);
        Text(Child(hud.transform, "look UI", new Vector3(0f, -0.1f, 0f)).transform, "look text", "look", Ink, Vector3.zero);
        Text(hud.transform, "money notification", string.Empty, Ink, new Vector3(0.4f, 0.3f, 0f)).gameObject.AddComponent<MoneyNotification>();
        TextMesh buy = Text(hud.transform, "buy item UI", string.Empty, Ink, new Vector3(0f, -0.3f, 0f));
        buy.gameObject.AddComponent<BuyItemUI>();
        buy.GetComponent<Renderer>().enabled = false;
    }

    // The pause menu 3 units before the UI camera: logo and settings page, hidden until paused.
    private static void BuildMenu(Camera ui)
    {
        Material plateOn = new Material(Shader.Find("Standard")) { name = "plate on", color = new Color(0.45f, 0.3f, 0.2f) };
        Material plateOff = new Material(Shader.Find("Standard")) { name = "plate off", color = new Color(0.6f, 0.55f, 0.5f) };
        Material paper = new Material(Shader.Find("Standard")) { name = "paper", mainTexture = new Texture2D(512, 512) { name = "paper" } };
        GameObject menu = Child(ui.transform, "menu", new Vector3(0f, 0f, 3f));
        menu.layer = UiLayer;
        Text(menu.transform, "logo", "logo", Ink, new Vector3(0f, 1.3f, 0f)).gameObject.SetActive(false);
        Transform page = Child(menu.transform, "settings", Vector3.zero).transform;
        page.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        page.gameObject.SetActive(false);

        Plate(page, "bg", paper, new Vector3(0f, 0f, 0.1f), new Vector3(6.4f, 4.4f, 1f), false);
        Text(page, "text (2)", "SETTINGS", Ink, new Vector3(0f, 1.8f, 0f));
        Text(page, "text (3)", "field of view", Ink, new Vector3(-2.4f, 0.2f, 0f));
        Text(page, "text fov", "65", Ink, new Vector3(2f, 0.2f, 0f));
        GameObject slider = Plate(page, "slider fov", plateOff, new Vector3(0.6f, 0.2f, 0f), new Vector3(2f, 0.13f, 1f), true);
        slider.AddComponent<GPButtonSliderVolume>().bar = "|";
        Text(slider.transform, "text volume", "||||||||||", BarInk, new Vector3(-0.45f, 0f, -0.01f));
        GameObject autosave = Plate(page, "switch", plateOn, new Vector3(-1.2f, 0.9f, 0f), new Vector3(0.4f, 0.2f, 1f), true);
        autosave.AddComponent<GoPointerButton>();
        Text(autosave.transform, "text (1)", "on", PlateInk, new Vector3(0f, 0f, -0.01f));
        GameObject checkbox = Plate(page, "chekbox (5)", plateOn, new Vector3(-1.2f, 0.5f, 0f), new Vector3(0.15f, 0.15f, 1f), true);
        checkbox.AddComponent<GoPointerButton>();
        Text(checkbox.transform, "text", "X", Ink, new Vector3(0f, 0.1f, -0.01f));
        GameObject back = Plate(page, "button back", plateOn, new Vector3(-2.6f, -1.6f, 0f), new Vector3(0.3f, 0.2f, 1f), true);
        back.AddComponent<GoPointerButton>();
        Text(back.transform, "text (1)", "<", PlateInk, new Vector3(0f, 0f, -0.01f));
        Transform recover = Child(page, "button recover", new Vector3(2.3f, -0.7f, -0.13f)).transform;
        Text(recover, "text", "Recover", PlateInk, new Vector3(0f, 0f, -0.01f));
        Plate(recover, "button", plateOn, Vector3.zero, new Vector3(1.2f, 0.25f, 1f), true).AddComponent<StartMenuButton>();

        menu.AddComponent<StartMenu>();
        menu.AddComponent<MouseButtonPointer>().uiCamera = ui;
        AutosaveUI autosaveUi = menu.AddComponent<AutosaveUI>();
        autosaveUi.onMaterial = plateOn;
        autosaveUi.offMaterial = plateOff;
        menu.AddComponent<UISoundPlayer>();
    }
}
