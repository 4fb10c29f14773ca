/*
 * Tests the photo panel's picture rows, depth of field with focus at centre, the framing grid, and
 * how the rows' sliders and step buttons behave. Each test runs through a Host script that starts
 * with MenuTests.Open. The constants are script fragments or get paths joined into those scripts.
 * Profile reads the post-processing profile of the player view's camera, which the panel swaps for
 * a copy while open. Focus at centre is tested against a box 25 m ahead or the sea below, in
 * linear colour space, and without the GPU feature or depth texture it needs. Several tests trace
 * how a slider position or step maps to a value and how the value text is formatted.
 */
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // Picture settings, depth of field, focus at centre, the framing grid and how the panel's
    // controls behave.
    public class PictureTests
    {
        private const string Open = MenuTests.Open;
        /// <summary>
        /// Before the panel opens and after it leaves, this is the game's profile; while the panel
        /// is open it is a copy named "(Clone)", as the first test checks.
        /// </summary>
        private const string Profile = "#\"player view\".PostProcessingBehaviour.profile";
        private const string Focus = "PhotoMode.instance.focusDistance";
        /// <summary>
        /// Each click flips the checkbox, so joining a constant in twice switches the feature off
        /// again.
        /// </summary>
        private const string DepthOfField = "click \"checkbox depth of field\"\n";
        private const string FocusAtCenter = "click \"checkbox focus at center\"\n";
        // The world button's collider is 0.2 m deep, so its near face stands 24.9 m ahead.
        private const string Box25 = "set #\"world button\".transform.position (0,2,25)\n";
        // 30° down from 2 m above the sea: the sea is 4 m away on the centre ray.
        private const string LookDown = "set #\"player view\".transform.rotation (0.258819,0,0,0.9659258)\n";
        /// <summary>
        /// A 1920×1080 screen cut in thirds: 1-pixel lines at x 640 and 1280 and at y 360 and 720.
        /// </summary>
        private const string Grid = "[(x:640.00, y:0.00, width:1.00, height:1080.00), (x:0.00, y:360.00, width:1920.00, height:1.00), " +
            "(x:1280.00, y:0.00, width:1.00, height:1080.00), (x:0.00, y:720.00, width:1920.00, height:1.00)]";

        /// <summary>
        /// Path of a row's value text; Value("tint") reads #"value tint".TextMesh.text.
        /// </summary>
        private static string Value(string row) => "#\"value " + row + "\".TextMesh.text";

        [Fact]
        public void PictureRowsSetACopyOfTheProfileAndLeavingPutsTheGamesOwnBack()
        {
            // One step from the game's value on each row: exposure's 0.1 is added to the game's
            // 0.5, the other rows replace the game's value.
            (string Button, string Field, float Copy, float Game)[] rows =
            {
                ("more exposure", "colorGrading.settings.basic.postExposure", 0.6f, 0.5f),
                ("less contrast", "colorGrading.settings.basic.contrast", 1.09f, 1.1f),
                ("more saturation", "colorGrading.settings.basic.saturation", 1.06f, 1.05f),
                ("more temperature", "colorGrading.settings.basic.temperature", 6f, 5f),
                ("less tint", "colorGrading.settings.basic.tint", -1f, 0f),
                ("more bloom", "bloom.settings.bloom.intensity", 0.81f, 0.8f),
                ("more bloom threshold", "bloom.settings.bloom.threshold", 1.11f, 1.1f),
                ("more vignette", "vignette.settings.intensity", 0.31f, 0.3f),
                ("more vignette softness", "vignette.settings.smoothness", 0.41f, 0.4f),
                ("more film grain", "grain.settings.intensity", 0.21f, 0.2f),
                ("more grain size", "grain.settings.size", 1.01f, 1f),
                ("more chromatic aberration", "chromaticAberration.settings.intensity", 0.11f, 0.1f),
            };
            // One get for the profile's name and one per field. The same block runs before and
            // after Leave, so each field has answer 0 in photo mode and answer 1 after leaving.
            string gets = "get " + Profile + ".name\n" + string.Concat(rows.Select(r => "get " + Profile + "." + r.Field + "\n"));
            // Each row's button is clicked once, then the gets run, then Leave, then the gets
            // again.
            Host host = Host.Run(Open + string.Concat(rows.Select(r => "click \"" + r.Button + "\"\n")) + gets +
                "click \"button Leave\"\n" + gets);
            Assert.Equal(new[] { "game profile(Clone)", "game profile" }, host.All(Profile + ".name"));
            foreach (var row in rows)
            {
                // Compared to four decimals. Contrast, for example, is 1.1 less one step of 0.01,
                // giving 1.09 in the copy, and is still 1.1 in the game's profile.
                Assert.Equal(row.Copy, host.Number(Profile + "." + row.Field, 0), 4);
                Assert.Equal(row.Game, host.Number(Profile + "." + row.Field, 1), 4);
            }
        }

        [Fact]
        public void OnlyAnIntensityRowSwitchesOnAnEffectTheGameHasOffAndEachResetPutsTheGamesValueBack()
        {
            // These three gets are reused at each stage. Each effect therefore gets three answers:
            // after the non-intensity rows, after the intensity rows, and after the resets.
            string enabled = "get " + Profile + ".vignette.enabled\nget " + Profile + ".grain.enabled\nget " +
                Profile + ".chromaticAberration.enabled\n";
            Host host = Host.Run(Open + @"
                click ""more vignette softness""
                click ""more grain size""
                " + enabled + @"
                click ""more vignette""
                click ""more film grain""
                click ""more chromatic aberration""
                click ""less exposure""
                " + enabled + @"
                click ""reset vignette""
                click ""reset vignette softness""
                click ""reset film grain""
                click ""reset chromatic aberration""
                click ""reset exposure""
                " + enabled + @"
                get " + Profile + @".vignette.settings.intensity
                get " + Profile + @".vignette.settings.smoothness
                get " + Profile + @".colorGrading.settings.basic.postExposure
                get #""value vignette"".TextMesh.text");
            // Softness and grain size leave their effects off, the intensity rows switch them on,
            // and the resets switch them off again along with the values.
            Assert.Equal(new[] { "False", "True", "False" }, host.All(Profile + ".vignette.enabled"));
            Assert.Equal(new[] { "False", "True", "False" }, host.All(Profile + ".grain.enabled"));
            Assert.Equal(new[] { "False", "True", "False" }, host.All(Profile + ".chromaticAberration.enabled"));
            // The resets restore the game's values: vignette 0.3, softness 0.4, and exposure 0.5
            // after its step down.
            Assert.Equal("0.3", host.Get(Profile + ".vignette.settings.intensity"));
            Assert.Equal("0.4", host.Get(Profile + ".vignette.settings.smoothness"));
            Assert.Equal("0.5", host.Get(Profile + ".colorGrading.settings.basic.postExposure"));
            // The vignette text uses two decimals.
            Assert.Equal("0.30", host.Get(Value("vignette")));
        }

        [Fact]
        public void DepthOfFieldUsesThePanelsFocusAndApertureWithTheCamerasFovAndTheLargeKernel()
        {
            string dof = Profile + ".depthOfField";
            // The first step and drag land while depth of field is off, so both must be ignored.
            Host host = Host.Run(Open + @"
                click ""more aperture""
                drag ""slider focus distance"" 0.9
                get #""value aperture"".TextMesh.text
                get #""value focus distance"".TextMesh.text
                get #""label aperture"".TextMesh.color
                get " + dof + @".enabled
                " + DepthOfField + @"
                click ""more aperture""
                click ""more focus distance""
                get #""label aperture"".TextMesh.color
                get " + dof + @".enabled
                get " + dof + @".settings.focusDistance
                get " + dof + @".settings.aperture
                get " + dof + @".settings.useCameraFov
                get " + dof + @".settings.kernelSize
                " + DepthOfField + @"
                get " + dof + @".enabled
                get " + dof + @".settings.kernelSize");
            // Both rows are dimmed and ignore presses while it is off.
            Assert.Equal("f/5.6", host.Get(Value("aperture")));
            Assert.Equal("10 m", host.Get(Value("focus distance")));
            // Only the alpha changes: 0.35 while dimmed, 1 once depth of field is on.
            Assert.Equal(new[] { "RGBA(0.200, 0.150, 0.100, 0.350)", "RGBA(0.200, 0.150, 0.100, 1.000)" },
                host.All("#\"label aperture\".TextMesh.color"));
            Assert.Equal(new[] { "False", "True", "False" }, host.All(dof + ".enabled"));
            // 10 m sits at 0.575 of the log strip, rounded to 58 hundredths; 59 is 10^(-1 + 0.59 * log10(3000)).
            Assert.Equal(11.259, host.Number(dof + ".settings.focusDistance"), 0.001);
            // Once the row is live, the aperture steps by 0.1, from f/5.6 to 5.7.
            Assert.Equal(5.7, host.Number(dof + ".settings.aperture"), 4);
            // The effect is set to take the camera's field of view.
            Assert.Equal("True", host.Get(dof + ".settings.useCameraFov"));
            // Off again, the game's own settings pass through.
            Assert.Equal(new[] { "Large", "Medium" }, host.All(dof + ".settings.kernelSize"));
        }

        [Fact]
        public void FocusAtCenterFocusesOnTheObjectOrTheSeaAtTheScreenCentre()
        {
            // Focus at centre is on before the first frame, so that frame measures the box.
            Host host = Host.Run(Open + Box25 + DepthOfField + FocusAtCenter + @"
                frames 1
                click ""more focus distance""
                get #""more focus distance"".MeshRenderer.sharedMaterial.name
                get PhotoMode.instance.focusDistance
                get #""value focus distance"".TextMesh.text
                get " + Profile + @".depthOfField.settings.focusDistance
                " + LookDown + @"
                frames 2
                get PhotoMode.instance.focusDistance
                get #""player view"".PostProcessingBehaviour.depthOfFieldTexture.name
                get #""player view"".PostProcessingBehaviour.depthOfFieldDepth
                get Shader.globalTextures[_CameraDepthTexture].name
                set #""player view"".transform.rotation (0,0,0,1)
                " + FocusAtCenter + @"
                frames 2
                get PhotoMode.instance.focusDistance");
            // With focus at centre on, the step's plate shows its off material, and the press
            // leaves the measured 24.9 alone.
            Assert.Equal("plate off", host.Get("#\"more focus distance\".MeshRenderer.sharedMaterial.name"));
            Assert.Equal(24.9, host.Number(Focus), 4);
            // Past 10 m the text shows whole metres, so 24.9 reads "25 m".
            Assert.Equal("25 m", host.Get(Value("focus distance")));
            Assert.Equal(24.9, host.Number(Profile + ".depthOfField.settings.focusDistance"), 4);
            // The sea, drawn into the private copy the pass reads: 4 m of the 1000 m far clip.
            Assert.Equal(4, host.Number(Focus, 1), 0.01);
            // The effect's depth input is swapped to the mod's own texture, which holds 4 / 1000 =
            // 0.004 at the centre. The global _CameraDepthTexture keeps the camera's texture.
            Assert.Equal("freecam photo depth", host.Get("#\"player view\".PostProcessingBehaviour.depthOfFieldTexture.name"));
            Assert.Equal(0.004, host.Number("#\"player view\".PostProcessingBehaviour.depthOfFieldDepth"), 0.00001);
            Assert.Equal("player view depth", host.Get("Shader.globalTextures[_CameraDepthTexture].name"));
            // The box read back while it was being switched off is not used.
            Assert.Equal(4, host.Number(Focus, 2), 0.01);
        }

        [Fact]
        public void TheCentreDepthIsUndoneFromLinearSpaceAndKeptWithinTheSlidersRange()
        {
            // Linear colour space is set before the box and the checkboxes, so every centre
            // reading here is taken in linear space.
            Host host = Host.Run(Open + "set QualitySettings.activeColorSpace Linear\n" + Box25 + DepthOfField + FocusAtCenter + @"
                frames 1
                get PhotoMode.instance.focusDistance
                set #""player view"".transform.rotation (-0.258819,0,0,0.9659258)
                frames 2
                get PhotoMode.instance.focusDistance
                set #""player view"".transform.rotation (0,0,0,1)
                set #""world button"".transform.position (0,2,0.15)
                frames 2
                get PhotoMode.instance.focusDistance");
            // Read as is, the curve's 0.00074 would give 0.74 m.
            Assert.Equal(24.9, host.Number(Focus), 0.01);
            // Looking up at the sky, depth 1 is the 1000 m far clip, kept to 300 m.
            Assert.Equal("300", host.Get(Focus, 1));
            // The box's near face 0.05 m ahead, kept to 0.1 m.
            Assert.Equal("0.1", host.Get(Focus, 2));
        }

        [Fact]
        public void AMissingGpuFeatureIsLoggedOnceAndLeavesTheRealDepthAndTheFocus()
        {
            Host host = Host.Run(Open + "set SystemInfo.supportsAsyncGPUReadback false\n" + Box25 + DepthOfField + FocusAtCenter + @"
                frames 3
                get PhotoMode.instance.focusDistance
                get #""player view"".PostProcessingBehaviour.depthOfFieldTexture.name");
            // Three frames give one log line: the error is not repeated each frame.
            Assert.Equal(1, host.Count("[Error: Free Camera and Collision] Photo mode: a shader or GPU feature depth of field needs"));
            // Focus stays at its starting 10, and the effect keeps the camera's depth texture.
            Assert.Equal("10", host.Get(Focus));
            Assert.Equal("player view depth", host.Get("#\"player view\".PostProcessingBehaviour.depthOfFieldTexture.name"));
        }

        [Fact]
        public void ACameraWithoutADepthTextureIsLoggedOnceAndNothingIsSwapped()
        {
            Host host = Host.Run(Open + @"
                set #""player view"".Camera.depthTextureMode None
                set Shader.globalTextures[_CameraDepthTexture] null
                " + Box25 + DepthOfField + FocusAtCenter + @"
                frames 3
                get PhotoMode.instance.focusDistance
                get Shader.globalTextures[_CameraDepthTexture]");
            // As with the missing GPU feature, the error is logged once and focus stays at 10.
            Assert.Equal(1, host.Count("[Error: Free Camera and Collision] Photo mode: the camera's depth texture was not found"));
            Assert.Equal("10", host.Get(Focus));
            // The global texture is still null after the frames, so nothing was put in its place.
            Assert.Equal("null", host.All("Shader.globalTextures[_CameraDepthTexture]").Last());
        }

        [Fact]
        public void TheFramingGridDrawsLinesAtTheThirdsOnlyWhileThePanelIsShown()
        {
            Host host = Host.Run(Open + @"
                get GUI.drawnThisFrame
                click ""checkbox framing grid""
                get GUI.drawnThisFrame
                click ""button Hide UI""
                get GUI.drawnThisFrame
                key Escape
                get GUI.drawnThisFrame");
            // Nothing is drawn before the checkbox or while Hide UI has hidden the panel. After
            // Escape the grid is back, so Escape here shows the panel again rather than leaving.
            Assert.Equal(new[] { "[]", Grid, "[]", Grid }, host.All("GUI.drawnThisFrame"));
        }

        [Fact]
        public void ASliderFollowsADragPastItsEndsAndItsStepsSnapAndRepeatWhenHeld()
        {
            string temperature = Profile + ".colorGrading.settings.basic.temperature";
            Host host = Host.Run(Open + @"
                drag ""slider temperature"" 0.25
                get #""value temperature"".TextMesh.text
                get " + temperature + @"
                click ""more temperature""
                get " + temperature + @"
                drag ""slider temperature"" -1
                get #""value temperature"".TextMesh.text
                drag ""slider temperature"" 2
                get #""value temperature"".TextMesh.text
                click ""more tint""
                down Mouse0
                frames 1
                get #""value tint"".TextMesh.text
                frames 21
                get #""value tint"".TextMesh.text
                frames 4
                get #""value tint"".TextMesh.text
                frames 5
                get #""value tint"".TextMesh.text
                up Mouse0
                frames 30
                get #""value tint"".TextMesh.text");
            // The bars span 1.575 to 2.115 of the strip's 1.545 to 2.145: a quarter across the
            // strip is (0.15 - 0.03) / 0.54 of -100 to 100.
            Assert.Equal(new[] { "-56", "-100", "100" }, host.All(Value("temperature")));
            // -100 + 200 × 0.12 / 0.54 = -55.556, which the text rounds to -56; snapped to -56 and
            // stepped by 1, it becomes -55.
            Assert.Equal(-55.556, host.Number(temperature), 0.001);
            // Snapped to the step of 1 before stepping.
            Assert.Equal("-55", host.Get(temperature, 1));
            // Pressed again, then held: 22 frames (0.37 s) on nothing more, at 26 (0.43 s) one
            // repeat, at 31 one more (every 0.06 s), none after release.
            Assert.Equal(new[] { "2", "2", "3", "4", "4" }, host.All(Value("tint")));
        }

        [Fact]
        public void HoveringLightsTheOutlineAndPlaysTheHoverSoundOncePerNewControlAndAPressClicks()
        {
            // The aperture press comes first, while depth of field is off, so the played list is
            // still empty after it.
            Host host = Host.Run(Open + @"
                click ""more aperture""
                get UISoundPlayer.instance.played
                click ""more exposure""
                get #""more exposure"".Outline.enabled
                click ""more exposure""
                click ""less exposure""
                get #""more exposure"".Outline.enabled
                get #""less exposure"".Outline.enabled
                get UISoundPlayer.instance.played");
            // The dimmed aperture row neither lights nor sounds.
            Assert.Equal("[]", host.Get("UISoundPlayer.instance.played"));
            // The outline follows the hovered control: lit on more exposure, then moved to less
            // exposure.
            Assert.Equal(new[] { "True", "False" }, host.All("#\"more exposure\".Outline.enabled"));
            Assert.Equal("True", host.Get("#\"less exposure\".Outline.enabled"));
            // The second press on more exposure clicks without another hover sound.
            Assert.Equal("[hover, click, click, hover, click]", host.Get("UISoundPlayer.instance.played", 1));
        }

        [Fact]
        public void FocusDistanceRunsOnALogScaleFromATenthOfAMetreTo300()
        {
            Host host = Host.Run(Open + DepthOfField + @"
                get #""bars focus distance"".TextMesh.text
                drag ""slider focus distance"" 0.5
                get PhotoMode.instance.focusDistance
                get #""value focus distance"".TextMesh.text
                drag ""slider focus distance"" -1
                get #""value focus distance"".TextMesh.text
                drag ""slider focus distance"" 2
                get #""value focus distance"".TextMesh.text");
            // 10 m is (1 + 1) / (1 + log10(300)) = 0.575 of the way: 11.5 bars round to 12.
            Assert.Equal(new string('|', 12), host.Get("#\"bars focus distance\".TextMesh.text"));
            // Half way is the geometric mean, sqrt(0.1 * 300).
            Assert.Equal(5.477, host.Number(Focus), 0.001);
            // 5.477 shows with one decimal as "5.5 m"; dragging past either end stops at 0.1 and
            // 300.
            Assert.Equal(new[] { "5.5 m", "0.1 m", "300 m" }, host.All(Value("focus distance")));
        }

        [Fact]
        public void StepsStopAtTheEndsOfTheRowsRange()
        {
            // Each slider is dragged past its end first, so the step press that follows must not
            // go beyond it.
            Host host = Host.Run(Open + @"
                drag ""slider vignette softness"" -1
                click ""less vignette softness""
                drag ""slider tint"" 2
                click ""more tint""
                get " + Profile + @".vignette.settings.smoothness
                get " + Profile + @".colorGrading.settings.basic.tint");
            // Vignette softness stops at 0.01 rather than 0, and tint at 100.
            Assert.Equal("0.01", host.Get(Profile + ".vignette.settings.smoothness"));
            Assert.Equal("100", host.Get(Profile + ".colorGrading.settings.basic.tint"));
        }

        [Fact]
        public void EachRowShowsItsValueInItsOwnFormat()
        {
            Host host = Host.Run(Open + @"
                get #""value exposure"".TextMesh.text
                click ""less exposure""
                get #""value exposure"".TextMesh.text
                click ""more exposure""
                click ""more exposure""
                get #""value exposure"".TextMesh.text
                get #""value aperture"".TextMesh.text
                get #""value temperature"".TextMesh.text
                get #""value bloom"".TextMesh.text");
            // Exposure shows the offset from the game's 0.5 with one decimal, with + on positive
            // values and no sign on "0.0".
            Assert.Equal(new[] { "0.0", "-0.1", "+0.1" }, host.All(Value("exposure")));
            Assert.Equal("f/5.6", host.Get(Value("aperture")));
            // Temperature is a whole number, bloom has two decimals, and aperture is an f-number.
            Assert.Equal("5", host.Get(Value("temperature")));
            Assert.Equal("0.80", host.Get(Value("bloom")));
        }
    }
}
