/*
 * Drives photo mode through text scripts: each test joins key, click, drag, set, frames and quit
 * lines with get lines built by Gets and hands the whole script to Host.Run in one call.
 * Afterwards it reads the answers back by path and by reading order. Get takes a path and a
 * reading index, All gives every reading of a path, and Number gives a reading as a number for
 * tolerance checks. A reading taken before photo mode opens is compared with the last reading
 * after it closes to prove the value came back, while other readings are matched against expected
 * text.
 */
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // Time of day, weather presets, fog, Hide UI, Reset All and the ways photo mode closes.
    public class WeatherTests
    {
        /// <summary>
        /// Reuses the opening script from MenuTests, so tests built on it start from the same open
        /// panel.
        /// </summary>
        private const string Open = MenuTests.Open;
        private const string OpenPm = "key Escape\nclick \"entry freecam_photomode\"\n";
        /// <summary>
        /// The path strings below are only ever placed after "get" or "set" in a script, so they
        /// must match the script's path syntax exactly.
        /// </summary>
        private const string Time = "Sun.sun.globalTime";
        private const string Light = "#sun.Light.intensity";
        private const string TimeText = "#\"value time of day\".TextMesh.text";
        private const string Target = "Weather.instance.targetWeatherSet.dayPalette.skyMaterial.name";
        private const string Lerp = "Weather.instance.lerp";
        private const string DayFog = "VolufogManager.instance.dayDensity";
        private const string NightFog = "VolufogManager.instance.nightDensity";
        private const string DayMult = "VolufogManager.instance.dayDensityMult";
        private const string NightMult = "VolufogManager.instance.nightDensityMult";
        private const string Fog = "RenderSettings.fogDensity";
        private const string GameFog = "Weather.instance.shown.fogDensity";
        private const string Fov = "#\"player view\".Camera.fieldOfView";
        private const string Body = "PlayerModel.Body.Instance.activeSelf";
        private const string Clicks = "#\"world button\".GoPointerButton.clicks";
        /// <summary>
        /// A suffix rather than a full path: it is appended to each entry of Systems to read that
        /// particle system's flag.
        /// </summary>
        private const string Unscaled = ".main.useUnscaledTime";
        // Multipliers other than 1 at opening, so what is scaled from them shows.
        private const string SetMults = "set #\"volumetric fog\".VolufogManager.dayDensityMult 0.5\n" +
            "set #\"volumetric fog\".VolufogManager.nightDensityMult 2\n";

        // The weather's five systems, then the two storms' (storm 2's last two are its bolts).
        private static readonly string[] Systems =
        {
            "Weather.instance.upperClouds", "Weather.instance.lowerClouds", "Weather.instance.rain",
            "Weather.instance.outerRain", "Weather.instance.rainSplash",
            "#\"wandering storm 1\".transform.children[0].ParticleSystem",
            "#\"wandering storm 1\".transform.children[1].ParticleSystem",
            "#\"wandering storm 2\".transform.children[0].ParticleSystem",
            "#\"wandering storm 2\".transform.children[1].ParticleSystem",
            "#\"lightning bolt 1\".ParticleSystem", "#\"lightning bolt 2\".ParticleSystem",
        };

        /// <summary>
        /// Builds one get line per path, in argument order; for example Gets(Time, Lerp) yields
        /// "get Sun.sun.globalTime\nget Weather.instance.lerp\n".
        /// </summary>
        private static string Gets(params string[] paths)
        {
            return string.Concat(paths.Select(p => "get " + p + "\n"));
        }

        /// <summary>
        /// Takes the same reading index from each path and keeps argument order, so the result can
        /// be compared position by position with an expected array.
        /// </summary>
        private static string[] Answers(Host host, int index, params string[] paths)
        {
            return paths.Select(p => host.Get(p, index)).ToArray();
        }

        /// <summary>
        /// Asserts that each path's first reading equals its last one; tests use it when the first
        /// get runs before opening and the last one after closing.
        /// </summary>
        private static void Same(Host host, params string[] paths)
        {
            foreach (string path in paths) Assert.Equal(host.Get(path, 0), host.All(path).Last());
        }

        [Fact]
        public void TimeOfDayStepsAndDragSetTheSunsGlobalTimeAndItsResetPutsTimeAndLightBack()
        {
            // Time is read four times: before opening (0), after one step (1), at the slider's
            // left end (2) and after the reset (3). TimeText is read three times and Light twice.
            Host host = Host.Run("key Escape\n" + Gets(Time) + "click \"freecam photo mode button\"\n" +
                "click \"more time of day\"\n" + Gets(Time, TimeText) +
                "drag \"slider time of day\" 0\n" + Gets(Time, TimeText, Light) +
                "click \"reset time of day\"\n" + Gets(Time, TimeText, Light));
            // 12:00 local snaps up to 12:05, less the region's 2 h.
            Assert.Equal(10 + 1 / 12.0, host.Number(Time, 1), 4);
            // Local 00:00 less 2 h wraps to 22; the dummy sun is then 1000 m down, under -50.
            Assert.Equal("22", host.Get(Time, 2));
            // The readings are the stepped 12:05, the slider's 00:00 and the reset's 12:00,
            // matching the second, third and fourth readings of Time.
            Assert.Equal(new[] { "12:05", "00:00", "12:00" }, host.All(TimeText));
            // The midnight reading gives 0 and the reset gives 1.2 back.
            Assert.Equal(new[] { "0", "1.2" }, host.All(Light));
            // The reset must leave the global time exactly as it read before the panel opened.
            Same(host, Time);
        }

        [Fact]
        public void TheGlobalTimeWrittenIsAlreadyWrappedIntoTheDay()
        {
            // The game's sun is stopped, as its own update wraps the time again.
            Host host = Host.Run("key Escape\nset Sun.sun.enabled false\nclick \"freecam photo mode button\"\n" +
                "drag \"slider time of day\" 0\n" + Gets(Time));
            // With the sun stopped, nothing else wraps the value, so a reading of 22 shows the
            // panel itself wrote the wrapped time rather than -2.
            Assert.Equal("22", host.Get(Time));
        }

        [Fact]
        public void ATimeChangeAppliesTheGamesStormFogUnlessAPresetIsLitAndItsResetGivesTheOpeningFog()
        {
            // DayFog is read three times: after a time step with no preset, after a time step with
            // Cloudy lit, and after Cloudy is unlit and time is reset.
            Host host = Host.Run("key Escape\nset WeatherStorms.currentStormDistance 2500\n" +
                "click \"freecam photo mode button\"\nclick \"more time of day\"\n" + Gets(DayFog) +
                "click \"weather Cloudy\"\nclick \"more time of day\"\n" + Gets(DayFog) +
                "click \"weather Cloudy\"\nclick \"reset time of day\"\n" + Gets(DayFog));
            // Storminess 1 - 2500/10000 = 0.75 between clear 0.2 and storm 0.8; cloudy's own 0.35;
            // then the clear values the fog had at opening.
            Assert.Equal(0.65, host.Number(DayFog, 0), 4);
            // The first reading is checked numerically above, 0.2 + 0.75 × (0.8 - 0.2) = 0.65. The
            // rest are compared as exact text, so they are skipped past it.
            Assert.Equal(new[] { "0.35", "0.2" }, host.All(DayFog).Skip(1));
        }

        [Fact]
        public void APresetTargetsTheRegionsSetWithItsFogIsLitAndPressedAgainGivesBackTheGamesWeather()
        {
            string rain = "#\"weather Rain\".MeshRenderer.sharedMaterial.name";
            string storm = "#\"weather Storm\".MeshRenderer.sharedMaterial.name";
            // Rain and Storm are each pressed once before Storm is pressed a second time. The
            // middle get omits Lerp, so Lerp has two readings.
            Host host = Host.Run("key Escape\nset #weather.Weather.lerp 0.25\nclick \"freecam photo mode button\"\n" +
                "click \"weather Rain\"\n" + Gets(Target, Lerp, DayFog, NightFog, Fog, rain) +
                "click \"weather Storm\"\n" + Gets(Target, DayFog, rain, storm) +
                "click \"weather Storm\"\n" + Gets(Target, Lerp, DayFog, NightFog, storm));
            Assert.Equal(new[] { "rain day sky", "storm day sky", "clear day sky" }, host.All(Target));
            // A lit preset shows at full blend 1, and unlighting it brings back the 0.25 that was
            // set before opening.
            Assert.Equal(new[] { "1", "0.25" }, host.All(Lerp));
            // Volumetric fog: rain 0.5, storm 0.8, then the clear 0.2 saved at opening (night x1.5).
            Assert.Equal(new[] { "0.5", "0.8", "0.2" }, host.All(DayFog));
            // Night density follows day density at 1.5 times: 0.5 × 1.5 = 0.75 under Rain and 0.2
            // × 1.5 = 0.3 once the preset is dropped. Storm's middle get does not read it.
            Assert.Equal(new[] { "0.75", "0.3" }, host.All(NightFog));
            // This is the only reading of the scene fog, taken while Rain is lit.
            Assert.Equal("0.008", host.Get(Fog));
            // Each plate reads on while its preset is lit. Rain's plate goes off when Storm is
            // pressed, and Storm's goes off when pressed again.
            Assert.Equal(new[] { "plate on", "plate off" }, host.All(rain));
            Assert.Equal(new[] { "plate on", "plate off" }, host.All(storm));
        }

        [Fact]
        public void FogMultipliesTheGamesDensityAndVolumetricFogTheOpeningMultipliersUntilTheirResets()
        {
            string[] texts = { "#\"value fog\".TextMesh.text", "#\"value volumetric fog\".TextMesh.text" };
            // Both sliders go to their right ends, then both rows are reset. Every path is read
            // once at x3 and once after the resets.
            Host host = Host.Run("key Escape\n" + SetMults + "click \"freecam photo mode button\"\n" +
                "drag \"slider fog\" 1\nframes 100\n" + Gets(Fog, GameFog) +
                "drag \"slider volumetric fog\" 1\n" + Gets(DayMult, NightMult) + Gets(texts) +
                "click \"reset fog\"\nclick \"reset volumetric fog\"\n" + Gets(Fog, GameFog, DayMult, NightMult) + Gets(texts));
            // The strips' right ends are x3.
            Assert.Equal(3 * host.Number(GameFog, 0), host.Number(Fog, 0), 6);
            // The opening multipliers are scaled by 3: 0.5 × 3 = 1.5 and 2 × 3 = 6.
            Assert.Equal(new[] { "1.5", "6", "x3.00", "x3.00" }, Answers(host, 0, DayMult, NightMult, texts[0], texts[1]));
            // The resets bring back the opening 0.5 and 2, and both labels return to x1.00.
            Assert.Equal(new[] { "0.5", "2", "x1.00", "x1.00" }, Answers(host, 1, DayMult, NightMult, texts[0], texts[1]));
            // After the fog reset, the scene fog again equals what the game itself computes.
            Assert.Equal(host.Get(GameFog, 1), host.Get(Fog, 1));
        }

        [Fact]
        public void TheFogRowsScaleTheGamesCurrentValuesNotTheirOwnEarlierResults()
        {
            // The fog is pushed to x3 before Storm is lit, so the later reading shows the
            // multiplier applied to the game's new value. The volumetric row steps one notch down
            // from x3.00.
            Host host = Host.Run("key Escape\n" + SetMults + "click \"freecam photo mode button\"\n" +
                "drag \"slider fog\" 1\nclick \"weather Storm\"\nframes 10\n" + Gets(Fog) +
                "drag \"slider volumetric fog\" 1\nclick \"less volumetric fog\"\n" + Gets(DayMult));
            // Three times the storm set's 0.016 the game now writes at full blend.
            Assert.Equal(0.048, host.Number(Fog), 6);
            // x2.99 of the 0.5 at opening, not of the 1.5 that x3 had made.
            Assert.Equal(1.495, host.Number(DayMult), 5);
        }

        [Fact]
        public void ParticlesRunOnUnscaledTimeWhileOpenAndGetTheirOwnSettingBackAfterLeaving()
        {
            // Each flag path is a system path with the unscaled-time suffix; Systems[7] is storm
            // 2's first child.
            string[] flags = Systems.Select(s => s + Unscaled).ToArray();
            // Storm 2's clouds already ran on unscaled time, as the weather's rain splash does.
            Host host = Host.Run("key Escape\nset " + Systems[7] + Unscaled + " true\n" +
                "click \"freecam photo mode button\"\n" + Gets(flags) +
                "click \"button Enable Storm\"\nclick \"button Leave\"\n" + Gets(flags));
            // While the panel is open, every system reads True, including those that started
            // False.
            Assert.All(Answers(host, 0, flags), a => Assert.Equal("True", a));
            // After leaving, only rain splash (index 4) and storm 2's first child (index 7) read
            // True, as each did before opening. Enabling a storm first checks that the storms'
            // systems are also handed back.
            Assert.Equal(new[] { "False", "False", "False", "False", "True", "False", "False", "True", "False", "False", "False" },
                Answers(host, 1, flags));
        }

        [Fact]
        public void HideUiHidesPanelAndHudAndLocksTheCursorUntilEscapeAndASecondEscapeLeaves()
        {
            string[] state =
            {
                "PhotoMode.IsPanelShown", "#\"UI camera\".Camera.cullingMask", "#crosshair.MeshRenderer.enabled",
                "#\"look text\".MeshRenderer.enabled", "#\"money notification\".MeshRenderer.enabled",
                "#\"buy item UI\".MeshRenderer.enabled", "Cursor.lockState", "Cursor.visible",
            };
            // The state is read with the UI hidden and again after the first Escape. Then a second
            // Escape is pressed and the open flag is read.
            Host host = Host.Run(Open + "click \"button Hide UI\"\n" + Gets(state) + "key Escape\n" + Gets(state) +
                "key Escape\nget PhotoMode.IsOpen\n");
            // A culling mask of 0 draws nothing; the UI layer is 5.
            Assert.Equal(new[] { "False", "0", "False", "False", "False", "False", "Locked", "False" }, Answers(host, 0, state));
            // The buy-item renderer was already off.
            Assert.Equal(new[] { "True", "32", "True", "True", "True", "False", "None", "True" }, Answers(host, 1, state));
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
        }

        [Fact]
        public void AClickOnThePanelMissesTheWorldButtonBehindItAndWithTheUiHiddenReachesIt()
        {
            // The world button is clicked once with the panel shown and once with the UI hidden,
            // giving two readings of its click count.
            Host host = Host.Run(Open + "click \"world button\"\n" + Gets(Clicks) +
                "click \"button Hide UI\"\nclick \"world button\"\n" + Gets(Clicks));
            Assert.Equal(new[] { "0", "1" }, host.All(Clicks));
        }

        [Fact]
        public void AClickBesideThePanelStillReachesTheWorld()
        {
            // The world button is moved to (-5,2,20) so that it sits beside the panel rather than
            // behind it.
            Host host = Host.Run("key Escape\nset #\"world button\".transform.position (-5,2,20)\n" +
                "click \"freecam photo mode button\"\nclick \"world button\"\n" + Gets(Clicks));
            Assert.Equal("1", host.Get(Clicks));
        }

        [Fact]
        public void ResetAllPutsBackTimePresetFogViewAndBodyReleasesTheStormAndStartsRowsAfresh()
        {
            string[] rows =
            {
                "#\"weather Storm\".MeshRenderer.sharedMaterial.name", "#\"button Enable Storm\".MeshRenderer.sharedMaterial.name",
                "#\"mark hide the player's body\".TextMesh.text", TimeText, "#\"value fog\".TextMesh.text",
                "#\"value volumetric fog\".TextMesh.text", "#\"value field of view\".TextMesh.text",
                "#\"value storm distance\".TextMesh.text",
            };
            string storm = "#\"wandering storm 2\".transform.localPosition";
            // Time and Lerp are read before opening and after Reset All. Every other path is read
            // once, after Reset All, having been changed by the clicks before it.
            Host host = Host.Run("key Escape\n" + Gets(Time, Lerp) + "click \"entry freecam_photomode\"\n" +
                "click \"more time of day\"\nclick \"more fog\"\nclick \"more volumetric fog\"\n" +
                "click \"less field of view\"\nclick \"checkbox hide the player's body\"\nclick \"button Enable Storm\"\n" +
                "click \"more storm distance\"\nclick \"weather Storm\"\nclick \"button Reset All\"\n" +
                Gets(Time, Lerp, Target, DayFog, DayMult, Fog, GameFog, Fov, Body, "PhotoMode.instance.summoned", storm) + Gets(rows),
                "--player-model");
            // Reset All must give back the time and blend the game had before opening.
            Same(host, Time, Lerp);
            // The reset restores the clear preset with fog 0.2 and multiplier 1, a field of view
            // of 65 and the body shown. Nothing stays summoned, and storm 2 reads at its listed
            // position.
            Assert.Equal(new[] { "clear day sky", "0.2", "1", "65", "True", "null", "(-6000.000, 600.000, 12000.000)" },
                Answers(host, 0, Target, DayFog, DayMult, Fov, Body, "PhotoMode.instance.summoned", storm));
            Assert.Equal(host.Get(GameFog), host.Get(Fog));
            // Row labels restart as well: both plates are off, the body mark is empty, and the
            // values read 12:00, x1.00, x1.00, 65 and 8.0 km.
            Assert.Equal(new[] { "plate off", "plate off", "", "12:00", "x1.00", "x1.00", "65", "8.0 km" }, Answers(host, 0, rows));
        }

        [Fact]
        public void WhenTheGameLeavesTheCursorMenuItClosesAndRestoresWithoutReopeningTheMenu()
        {
            // Setting inCursorMenu to false acts as the game leaving its menu, and one frame
            // passes before the readings are taken.
            Host host = Host.Run("key Escape\n" + Gets(Time) + "click \"freecam photo mode button\"\n" +
                "click \"more time of day\"\nclick \"weather Rain\"\nclick \"more volumetric fog\"\nclick \"button Hide UI\"\n" +
                "set GameState.inCursorMenu false\nframes 1\n" +
                Gets("PhotoMode.IsOpen", "#menu.StartMenu.settingsUI.activeSelf", "#menu.StartMenu.logo.activeSelf", Time,
                    Target, DayMult, Systems[2] + Unscaled, "#\"UI camera\".Camera.cullingMask", "#crosshair.MeshRenderer.enabled",
                    "Cursor.lockState"));
            // The time stepped while open must match its reading from before opening.
            Same(host, Time);
            // Photo mode is closed, and neither the settings UI nor the logo is back. Weather,
            // multiplier, rain flag, UI mask, crosshair and cursor all read their opening values.
            Assert.Equal(new[] { "False", "False", "False", "clear day sky", "1", "False", "32", "True", "None" },
                Answers(host, 0, "PhotoMode.IsOpen", "#menu.StartMenu.settingsUI.activeSelf", "#menu.StartMenu.logo.activeSelf",
                    Target, DayMult, Systems[2] + Unscaled, "#\"UI camera\".Camera.cullingMask", "#crosshair.MeshRenderer.enabled",
                    "Cursor.lockState"));
        }

        [Fact]
        public void QuittingWhileOpenRestoresTheGameWithoutReopeningTheMenu()
        {
            // Quit is issued while time, preset and volumetric fog are all changed, and every
            // reading is taken after it.
            Host host = Host.Run("key Escape\n" + Gets(Time, Lerp) + "click \"freecam photo mode button\"\n" +
                "click \"more time of day\"\nclick \"weather Rain\"\nclick \"more volumetric fog\"\nquit\n" +
                Gets("PhotoMode.IsOpen", "#menu.StartMenu.settingsUI.activeSelf", Time, Lerp, Target, DayFog, DayMult,
                    Systems[2] + Unscaled));
            Same(host, Time, Lerp);
            // Closing by quit shows the same restoration as leaving, and the settings UI stays
            // off.
            Assert.Equal(new[] { "False", "False", "clear day sky", "0.2", "1", "False" },
                Answers(host, 0, "PhotoMode.IsOpen", "#menu.StartMenu.settingsUI.activeSelf", Target, DayFog, DayMult,
                    Systems[2] + Unscaled));
        }

        [Fact]
        public void LeavingRestoresEveryValueToWhatItWasAtOpening()
        {
            string[] storm =
            {
                "#\"wandering storm 1\".transform.localPosition", "#\"wandering storm 1\".WanderingStorm.active",
                "WeatherStorms.instance.currentStorm.name", "WeatherStorms.currentStormDistance",
            };
            // A preset is lit over the summoned storm, so the weather must be restored after the
            // game's storm (2500 m off, fog 0.65) is applied again; opening blend and multipliers
            // are set apart from what the panel writes.
            Host host = Host.Run("key Escape\nset WeatherStorms.currentStormDistance 2500\nset #weather.Weather.lerp 0.25\n" +
                SetMults + Gets(Time) + "click \"entry freecam_photomode\"\n" +
                "drag \"slider time of day\" 0\nclick \"storm next\"\nclick \"button Enable Storm\"\nclick \"weather Storm\"\n" +
                "drag \"slider fog\" 1\ndrag \"slider volumetric fog\" 1\nclick \"less field of view\"\n" +
                "click \"checkbox hide the player's body\"\nclick \"button Leave\"\n" +
                Gets(Time, Light, Target, Lerp, DayFog, NightFog, DayMult, NightMult, Fog, Fov, Body) + Gets(storm),
                "--player-model");
            // The scene fog is expected at 0.004 + 0.25 × (0.002 - 0.004) = 0.0035.
            Same(host, Time);
            // Fog: Lerp(cloudy 0.004, clear 0.002, 0.25), no longer multiplied.
            Assert.Equal(new[] { "1.2", "clear day sky", "0.25", "0.2", "0.3", "0.5", "2", "0.0035", "65", "True" },
                Answers(host, 0, Light, Target, Lerp, DayFog, NightFog, DayMult, NightMult, Fog, Fov, Body));
            // Storm 1 reads inactive at its listed position, and the game's current storm stays
            // wandering storm 2 at the 2500 set before opening.
            Assert.Equal(new[] { "(20000.000, 600.000, 25000.000)", "False", "wandering storm 2", "2500" },
                storm.Select(p => host.All(p).Last()));
        }
    }
}
