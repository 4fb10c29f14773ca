using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // The storm row, a summoned storm, its lightning and the Better Storms stand-in.
    public class StormTests
    {
        private const string Storm1 = "#\"wandering storm 1\"";
        private const string Storm2 = "#\"wandering storm 2\"";
        private const string Clouds2 = Storm2 + ".WanderingStorm.bottomParticles";
        private const string Rain2 = Storm2 + ".transform.children[1].ParticleSystem";
        private const string Bolt = "#\"lightning bolt 1\".ParticleSystem";
        private const string Light = "#lightning.Light";
        private const string Cooldown = "#lightning.WanderingStormLightning.lightningCooldown";
        private const string Eye = "#\"Better Storm Squall\".StormEye.shownClearness";
        private const string Value = "#\"value storm ";
        private const string Name = "#\"storm name\".TextMesh.text";
        private const string Target = "Weather.instance.targetWeatherSet.fogDensity";
        private const string Lerp = "Weather.instance.lerp";
        private const string Blended = "WeatherStorms.instance.blendedSet.fogDensity";
        private const string Current = "WeatherStorms.instance.currentStorm";
        private const string Distance = "WeatherStorms.currentStormDistance";
        private const string DayFog = "VolufogManager.instance.dayDensity";
        private const string Exposure = "RenderSettings.skybox.properties";
        private const string Open = MenuTests.Open;
        private const string Summon = "click \"button Enable Storm\"\n";
        private const string Strike = "click \"button Summon Lightning\"\n";
        private const string Next = "click \"storm next\"\n";
        // The game's own storm 5 km away, so its weather applied again differs from clear.
        private const string Near = "set " + Distance + " 5000\n";

        private static string Gets(params string[] paths) => string.Concat(paths.Select(p => "get " + p + "\n"));

        // The blended set's day and dawn sky, then the clear set's.
        private static readonly string[] Skies = new[] { "WeatherStorms.instance.blendedSet", "Weather.instance.currentRegion.clearWeather" }
            .SelectMany(s => new[] { s + ".dayPalette", s + ".dawnPalette" }).Select(s => s + ".skyMaterial.properties").ToArray();

        [Fact]
        public void TheStormRowNamesTheStormsStartsOnTheGamesCurrentOneAndWraps()
        {
            Host host = Host.Run(Open + Gets(Name) + Next + Gets(Name) + Next + Gets(Name) +
                Next + Gets(Name) + "click \"storm previous\"\n" + Gets(Name), "--better-storms");
            // Storm 2 is the nearer, so the game's current one; Better Storms' squall comes third.
            Assert.Equal(new[] { "storm: Game storm 2", "storm: Squall", "storm: Game storm 1", "storm: Game storm 2", "storm: Game storm 1" },
                host.All(Name));
        }

        [Fact]
        public void WithNoStormsTheRowShowsNoStormAndItsButtonsAreDimmedAndDead()
        {
            string[] plates = { "#\"storm previous\"", "#\"storm next\"", "#\"button Enable Storm\"" };
            plates = plates.Select(p => p + ".MeshRenderer.sharedMaterial.name").ToArray();
            Host host = Host.Run("set WeatherStorms.instance.storms null\n" + Open + "click \"storm next\"\nclick \"storm previous\"\n" + Summon +
                Gets(Name, "#\"storm name\".TextMesh.color", "#\"text Summon Lightning\".TextMesh.color") + Gets(plates));
            Assert.Equal("no storm", host.Get(Name));
            // Ink and plate ink at alpha 0.35.
            Assert.Equal("RGBA(0.200, 0.150, 0.100, 0.350)", host.Get("#\"storm name\".TextMesh.color"));
            Assert.Equal("RGBA(0.950, 0.900, 0.800, 0.350)", host.Get("#\"text Summon Lightning\".TextMesh.color"));
            foreach (string plate in plates) Assert.Equal("plate off", host.Get(plate));
        }

        [Fact]
        public void BeforeEnableStormTheStormRowsLightningAndSwappingMoveNothing()
        {
            Host host = Host.Run(Open + "click \"more storm distance\"\nclick \"less storm direction\"\n" + Strike + Next +
                Gets(Value + "distance\".TextMesh.text", Value + "direction\".TextMesh.text", Light + ".enabled",
                    Storm1 + ".transform.position", Storm1 + ".WanderingStorm.active"));
            Assert.Equal("8.0 km", host.Get(Value + "distance\".TextMesh.text"));
            Assert.Equal("0°", host.Get(Value + "direction\".TextMesh.text"));
            Assert.Equal("False", host.Get(Light + ".enabled"));
            Assert.Equal("(20000.000, 600.000, 25000.000)", host.Get(Storm1 + ".transform.position"));
            Assert.Equal("False", host.Get(Storm1 + ".WanderingStorm.active"));
        }

        [Fact]
        public void EnableStormBringsTheStormAheadToDriveTheWeatherAndPressingAgainPutsItBack()
        {
            string[] state = { Storm2 + ".transform.position", Storm2 + ".WanderingStorm.active", Clouds2 + ".particleCount",
                Clouds2 + ".emission.enabled", Rain2 + ".particleCount", Bolt + ".particleCount", Current, Distance, Target, Lerp, DayFog };
            Host host = Host.Run(Open + Summon + Gets(state) + Gets(Blended) + Summon + "frames 60\n" + Gets(state));
            Assert.Equal(new[] { "(0.000, 600.000, 8000.000)", "(-6000.000, 600.000, 12000.000)" }, host.All(state[0]));
            Assert.Equal(new[] { "True", "False" }, host.All(state[1]));
            // Filled at once: 60 s simulated at 20 a second, capped at 1000; bolts are not filled.
            // The storm's clouds and rain were empty before, and stay so after.
            Assert.Equal(new[] { "1000", "0" }, host.All(state[2]));
            Assert.Equal(new[] { "True", "False" }, host.All(state[3]));
            Assert.Equal(new[] { "1000", "0" }, host.All(state[4]));
            Assert.Equal(new[] { "0", "0" }, host.All(state[5]));
            Assert.Equal(new[] { "wandering storm 2 (WanderingStorm)", "wandering storm 2 (WanderingStorm)" }, host.All(Current));
            // From the view at (0,2,0) to (0,600,8000), then to (-6000,600,12000) as before.
            Assert.Equal(new[] { "8022.3193", "13429.729" }, host.All(Distance));
            // Storminess (10000 - 8022.3193) / 10000 = 0.19777: fog 0.002 + 0.014 * 0.19777 and
            // volumetric fog 0.2 + 0.6 * 0.19777.
            Assert.Equal("0.004768753", host.Get(Blended));
            Assert.Equal(new[] { "0.004768753", "0.002" }, host.All(Target));
            // One frame of 1/60 of the 60 s transition ran before the pause menu stopped time.
            Assert.Equal(new[] { "1", "0.00027777778" }, host.All(Lerp));
            Assert.Equal(new[] { "0.31866086", "0.2" }, host.All(DayFog));
        }

        [Fact]
        public void StormDistanceAndDirectionMoveTheSummonedStormAndItsWeather()
        {
            Host host = Host.Run(Open + Summon + "click \"more storm distance\"\n" + Gets(Storm2 + ".transform.position", Distance, Target) +
                "click \"less storm direction\"\n" + Gets(Storm2 + ".transform.position", Value + "direction\".TextMesh.text"));
            // 8.1 km ahead at 600 m; then turned 1° left: (-8100 sin 1°, 600, 8100 cos 1°).
            Assert.Equal(new[] { "(0.000, 600.000, 8100.000)", "(-141.365, 600.000, 8098.767)" }, host.All(Storm2 + ".transform.position"));
            Assert.Equal("8122.045", host.Get(Distance));
            Assert.Equal("0.004629137", host.Get(Target));
            Assert.Equal("-1°", host.Get(Value + "direction\".TextMesh.text"));
        }

        [Fact]
        public void SwappingWhileSummonedPutsTheFirstBackAndTheGamesStormIsSavedOnce()
        {
            Host host = Host.Run(Open + Summon + "click \"storm previous\"\n" + Strike +
                Gets(Storm1 + ".transform.position", Storm1 + ".WanderingStorm.active", Storm2 + ".transform.position", Current,
                    "#\"button Summon Lightning\".MeshRenderer.sharedMaterial.name", Light + ".enabled") +
                Summon + Gets(Storm1 + ".transform.position", Current, Distance));
            Assert.Equal(new[] { "(0.000, 600.000, 8000.000)", "(20000.000, 600.000, 25000.000)" }, host.All(Storm1 + ".transform.position"));
            Assert.Equal("True", host.Get(Storm1 + ".WanderingStorm.active"));
            Assert.Equal("(-6000.000, 600.000, 12000.000)", host.Get(Storm2 + ".transform.position"));
            // Storm 1 has no lightning.
            Assert.Equal("plate off", host.Get("#\"button Summon Lightning\".MeshRenderer.sharedMaterial.name"));
            Assert.Equal("False", host.Get(Light + ".enabled"));
            Assert.Equal(new[] { "wandering storm 1 (WanderingStorm)", "wandering storm 2 (WanderingStorm)" }, host.All(Current));
            Assert.Equal("13429.729", host.Get(Distance));
        }

        [Fact]
        public void APresetChosenWhileSummonedStaysOverTheStormsWeatherAndAfterIt()
        {
            const string Rain = "click \"weather Rain\"\n";
            Host host = Host.Run(Open + Summon + Rain + "click \"more storm distance\"\n" + Gets(Distance, Target, DayFog) +
                Rain + Gets(Target) + Rain + Summon + Gets(Target, Lerp, DayFog));
            // The storm moved to 8.1 km, but the rain set and its fog hold.
            Assert.Equal("8122.045", host.Get(Distance));
            Assert.Equal("0.008", host.Get(Target));
            Assert.Equal(new[] { "0.5", "0.5" }, host.All(DayFog));
            // Pressing the lit preset hands the weather back to the storm at 8.1 km.
            Assert.Equal("0.004629137", host.Get(Target, 1));
            Assert.Equal("0.008", host.Get(Target, 2));
            Assert.Equal("1", host.Get(Lerp));
        }

        [Fact]
        public void TheStormsSkyIsDrawnWithCopiesAndTheOriginalsComeBack()
        {
            Host host = Host.Run(Near + Open + Summon + Gets(Skies) + Summon + Gets(Skies) + Gets(Blended, Target));
            // At 8 km: 1.3 - 0.8 * 0.19777 by day, 0.8 of that at dawn; the clear sky untouched.
            Assert.Equal(new[] { "[[_Exposure, 1.1417855]]", "[[_Exposure, 0.9]]" }, host.All(Skies[0]));
            Assert.Equal(new[] { "[[_Exposure, 0.9134284]]", "[[_Exposure, 0.71999997]]" }, host.All(Skies[1]));
            // After, the game's blend at 5 km writes 1.3 - 0.8 * 0.5 into the clear set's own
            // materials, which the blended set draws with again.
            Assert.Equal(new[] { "[[_Exposure, 1.3]]", "[[_Exposure, 0.9]]" }, host.All(Skies[2]));
            Assert.Equal(new[] { "[[_Exposure, 1.04]]", "[[_Exposure, 0.71999997]]" }, host.All(Skies[3]));
            Assert.Equal("0.009000001", host.Get(Blended));
            Assert.Equal("0.002", host.Get(Target));
        }

        [Fact]
        public void SummonLightningStrikesOnlyOnRequestAndHoldsTheFlash()
        {
            const string Paused = Bolt + ".isPaused";
            Host host = Host.Run(Open + Gets(Cooldown) + Summon + "frames 60\n" + Gets(Light + ".enabled", Cooldown) + Strike +
                Gets(Light + ".enabled", Bolt + ".isPlaying") + "frames 40\n" + Gets(Paused) + "frames 1\n" +
                Gets(Paused, Bolt + ".particleCount") + "frames 60\n" +
                Gets(Light + ".enabled", Light + ".intensity", "#lightning.WanderingStormLightning.lightTimer", Bolt + ".particleCount") +
                Summon + Gets(Light + ".enabled", Bolt + ".particleCount", Bolt + ".isPlaying", Cooldown));
            // 20 s less the frame before the pause; float.MaxValue while summoned.
            Assert.Equal(new[] { "19.983334", "3.4028235E+38", "19.983334" }, host.All(Cooldown));
            Assert.Equal(new[] { "False", "True", "True", "False" }, host.All(Light + ".enabled"));
            Assert.Equal(new[] { "True", "False" }, host.All(Bolt + ".isPlaying"));
            // The click's release frame is the first after the strike: 41 frames fall short of
            // 0.69 s, the 42nd reaches it.
            Assert.Equal(new[] { "False", "True" }, host.All(Paused));
            Assert.Equal(host.Get(Bolt + ".particleCount"), host.Get(Bolt + ".particleCount", 1));
            Assert.Equal("0", host.Get(Bolt + ".particleCount", 2));
            // The game's flash curve 8 * (1 - t / 1.5) held at t = 0.69.
            Assert.Equal("0.69", host.Get("#lightning.WanderingStormLightning.lightTimer"));
            Assert.Equal("4.3199997", host.Get(Light + ".intensity"));
        }

        [Fact]
        public void FlashLightSetsTheLightAndFlashSkyScalesTheGamesOwnValuesWithoutCompounding()
        {
            string[] colours = { "RenderSettings.ambientLight", "RenderSettings.ambientEquatorColor", "RenderSettings.ambientGroundColor", "RenderSettings.fogColor" };
            Host host = Host.Run(Open + Summon + Strike + "frames 45\nclick \"more flash light\"\n" + Gets(Light + ".intensity") +
                "drag \"slider flash sky brightness\" 1\nframes 10\n" + Gets(colours) + Gets(Exposure) + "drag \"slider storm distance\" 0\n" +
                Gets(Exposure) + "drag \"slider flash sky brightness\" 0\n" + Gets(Exposure, colours[0]) +
                "drag \"slider flash sky brightness\" 1\nclick \"weather Clear\"\nframes 2\nclick \"weather Rain\"\nframes 2\n" + Gets(Skies[2]));
            // One 0.5 step up from the held 4.32, which rounds to 4.5.
            Assert.Equal("5", host.Get(Light + ".intensity"));
            // x4 over the blended set at 8 km: ambient 0.7 - 0.45 * 0.19777 and so on.
            Assert.Equal("RGBA(2.444, 2.444, 2.688, 4.000)", host.Get(colours[0]));
            Assert.Equal("RGBA(2.200, 2.200, 2.444, 4.000)", host.Get(colours[1]));
            Assert.Equal("RGBA(0.978, 0.978, 0.978, 4.000)", host.Get(colours[2]));
            Assert.Equal("RGBA(2.444, 2.566, 2.688, 4.000)", host.Get(colours[3]));
            // 4 * 1.1417855 after ten frames; then the storm at 598 m writes 1.3 - 0.8 * 0.9402,
            // the new base: 4 * 0.54784; x1.0 leaves the game's own values.
            Assert.Equal(new[] { "[[_Exposure, 4.567142]]", "[[_Exposure, 2.19136]]", "[[_Exposure, 0.54784]]" }, host.All(Exposure));
            Assert.Equal("RGBA(0.277, 0.277, 0.305, 1.000)", host.Get(colours[0], 1));
            // A sky the flash scaled gets its own exposure back when the weather moves off it.
            Assert.Equal("[[_Exposure, 1.3]]", host.Get(Skies[2]));
        }

        [Fact]
        public void AnEyeClearsAsItsStormComesOverTheViewAtMostTheWholeRangeIn1Point5Seconds()
        {
            Host host = Host.Run(Open + Next + Summon + "drag \"slider storm distance\" 0\nframes 42\n" + Gets(Eye) +
                "frames 60\n" + Gets(Eye, Target) + Summon + Gets(Eye), "--better-storms");
            // 46 frames (0.77 s) since the drag began, give or take a 0.05 s check: about half.
            Assert.InRange(host.Number(Eye), 0.45f, 0.56f);
            Assert.Equal("1", host.Get(Eye, 1));
            // Applied again, Better Storms' patch blends the storm's weather all the way to clear.
            Assert.Equal(0.002f, host.Number(Target), 6);
            Assert.Equal("0", host.Get(Eye, 2));
        }

        [Fact]
        public void AnEyeClearsByWhereTheViewIsBetweenItsEdgesAndShowsItsOwnClearnessAfter()
        {
            Host host = Host.Run("set WeatherStorms.instance.storms[2].StormEye.shownClearness 0.25\n" + Open + Next + Summon +
                "set #\"player view\".transform.position (0,2,6000)\nframes 90\n" + Gets(Eye, Distance, Target) +
                "click \"button Leave\"\n" + Gets(Eye), "--better-storms");
            // 2000 m across, halfway from the outer 3000 to the inner 1000.
            Assert.Equal("0.5", host.Get(Eye));
            Assert.Equal("2118.3022", host.Get(Distance));
            // Halfway from the storm's 0.002 + 0.014 * (10000 - 2118.3022) / 10000 to clear.
            Assert.Equal("0.0075171893", host.Get(Target));
            Assert.Equal("0.25", host.Get(Eye, 1));
        }

        [Fact]
        public void BetterStormsParticlesMadeAfterOpeningRunOnUnscaledTimeUntilLeaving()
        {
            string[] flags = { "#\"Better Storm Rain\"", "#\"Better Storm Gentle Snow Particles\"", "#\"Better Storm Sand Particles\"" };
            flags = flags.Select(f => f + ".ParticleSystem.main.useUnscaledTime").ToArray();
            // Its storm becoming active makes them; they are looked for once a second.
            Host host = Host.Run(Open + Next + Summon + "frames 60\n" + Gets(flags) +
                "click \"button Leave\"\n" + Gets(flags), "--better-storms");
            foreach (string flag in flags) Assert.Equal(new[] { "True", "False" }, host.All(flag));
        }

        [Fact]
        public void BetterStormsParticlesThereAtOpeningGetTheirOwnSettingBack()
        {
            string[] flags = { "#\"Better Storm Rain\"", "#\"Better Storm Sand Particles\"" };
            flags = flags.Select(f => f + ".ParticleSystem.main.useUnscaledTime").ToArray();
            // The squall was active in play, and Better Storms runs its sand on unscaled time.
            Host host = Host.Run("set #\"Better Storm Squall\".WanderingStorm.active true\nframes 1\n" +
                "set #\"Better Storm Sand Particles\".ParticleSystem.main.useUnscaledTime true\n" + Open + Gets(flags) +
                "click \"button Leave\"\n" + Gets(flags), "--better-storms");
            Assert.Equal(new[] { "True", "False" }, host.All(flags[0]));
            Assert.Equal(new[] { "True", "True" }, host.All(flags[1]));
        }

        [Fact]
        public void LeavingWhileAStormIsSummonedPutsEverythingBack()
        {
            Host host = Host.Run(Near + Open + Summon + Strike + "drag \"slider flash sky brightness\" 1\nframes 45\nclick \"button Leave\"\n" +
                Gets(Storm2 + ".transform.position", Storm2 + ".WanderingStorm.active", Clouds2 + ".particleCount",
                    Clouds2 + ".main.useUnscaledTime", Light + ".enabled", Cooldown, Distance, Target, Lerp, DayFog, Skies[0], Skies[2]));
            Assert.Equal("(-6000.000, 600.000, 12000.000)", host.Get(Storm2 + ".transform.position"));
            Assert.Equal("False", host.Get(Storm2 + ".WanderingStorm.active"));
            Assert.Equal("0", host.Get(Clouds2 + ".particleCount"));
            Assert.Equal("False", host.Get(Clouds2 + ".main.useUnscaledTime"));
            Assert.Equal("False", host.Get(Light + ".enabled"));
            Assert.Equal("19.983334", host.Get(Cooldown));
            Assert.Equal("5000", host.All(Distance).Last());
            Assert.Equal("0.002", host.Get(Target));
            Assert.Equal("0.00027777778", host.Get(Lerp));
            Assert.Equal("0.2", host.Get(DayFog));
            // The game's storm at 5 km applied again, into the clear sky the blended set shares.
            Assert.Equal("[[_Exposure, 0.9]]", host.Get(Skies[0]));
            Assert.Equal("[[_Exposure, 0.9]]", host.Get(Skies[2]));
        }
    }
}
