/*
 * Each test writes a command script of key presses, held keys, frames, mouse looks, drags, clicks,
 * sets and gets, runs it through Host in a new process, and checks the printed answers. Together
 * they cover the free camera toggled by B: it moves and turns on unscaled time, is refused outside
 * play, and on turning off puts the view's position, rotation and field of view back. The field of
 * view row is checked against it as well. Its upper end is the camera's value when the panel
 * opened, or when the free camera went on. Leaving turns the free camera off before the row
 * restores the opening value. The last test checks how the sun's light fades as the view goes
 * below the sea.
 */
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // The free camera, and the field of view row that works through it.
    public class FreeCameraTests
    {
        /// <summary>
        /// Written with the quotes a script needs, so the key passed to Host.All matches the text a
        /// get echoes back; in the verbatim scripts below, the doubled quotes give the same
        /// #"player view".
        /// </summary>
        private const string View = "#\"player view\"";

        [Fact]
        public void BTurnsItOnToMoveAndLookAndOffPuttingTheViewBack()
        {
            // 10 m/s for 30 frames of 1/60 s is 5 m; the look turns 200 × 0.1 × 2 = 40°.
            Host host = Host.Run(@"
                key B
                get FreeCameraController.IsFreeCameraOn
                down W
                frames 30
                up W
                down A
                frames 30
                up A
                look 200 0
                down S
                frames 30
                up S
                down D
                frames 30
                up D
                get #""player view"".transform.position.x
                get #""player view"".transform.position.z
                set #""player view"".Camera.fieldOfView 40
                key B
                get FreeCameraController.IsFreeCameraOn
                get #""player view"".transform.position
                get #""player view"".transform.rotation
                get #""player view"".Camera.fieldOfView");
            // One answer per get, in order: on after the first B, off after the second.
            Assert.Equal(new[] { "True", "False" }, host.All("FreeCameraController.IsFreeCameraOn"));
            // Forward 5 and left 5, then turned 40°: back 5 along (sin 40, cos 40), right 5
            // along (cos 40, -sin 40).
            Assert.Equal(-5f - 3.214f + 3.830f, host.Number(View + ".transform.position.x"), 2);
            // The sums come to x = -4.384 and z = -2.044, compared to two decimal places.
            Assert.Equal(5f - 3.830f - 3.214f, host.Number(View + ".transform.position.z"), 2);
            // After the second B the view is back at its start, although it moved and turned while
            // the free camera was on.
            Assert.Equal("(0.000, 2.000, 0.000)", host.Get(View + ".transform.position"));
            Assert.Equal("(0.000, 0.000, 0.000, 1.000)", host.Get(View + ".transform.rotation"));
            // 65 rather than the 40 set while the free camera was on.
            Assert.Equal("65", host.Get(View + ".Camera.fieldOfView"));
        }

        [Fact]
        public void ItMovesOnUnscaledTimeWhileThePauseMenuHasStoppedTheGame()
        {
            // Escape opens the pause menu, which stops game time (the timeScale 0 checked below),
            // before B turns the free camera on.
            Host host = Host.Run(@"
                key Escape
                key B
                down W
                frames 30
                up W
                get Time.timeScale
                get #""player view"".transform.position.z");
            Assert.Equal("0", host.Get("Time.timeScale"));
            // The full 5 m (10 m/s × 30 frames × 1/60 s) still comes through with time stopped, so
            // movement runs on unscaled frame time.
            Assert.Equal(5f, host.Number(View + ".transform.position.z"), 3);
        }

        [Fact]
        public void BDoesNothingOutOfPlay()
        {
            // With GameState.playing false, B must leave the free camera off.
            Host host = Host.Run(@"
                set GameState.playing false
                key B
                get FreeCameraController.IsFreeCameraOn");
            Assert.Equal("False", host.Get("FreeCameraController.IsFreeCameraOn"));
        }

        [Fact]
        public void WithTheFreeCameraOffTheRowSetsTheCamerasFieldOfViewUpToThatAtOpening()
        {
            // The camera is narrowed to 50 before the panel opens, so 50 becomes the row's upper
            // end. Dragging past the slider's right end gives 50, dragging to its left end gives
            // 20, and reset goes back to 50.
            Host host = Host.Run(@"
                set #""player view"".Camera.fieldOfView 50
                " + MenuTests.Open + @"
                drag ""slider field of view"" 1.2
                get #""player view"".Camera.fieldOfView
                drag ""slider field of view"" 0
                get #""player view"".Camera.fieldOfView
                get #""value field of view"".TextMesh.text
                click ""reset field of view""
                get #""player view"".Camera.fieldOfView");
            Assert.Equal(new[] { "50", "20", "50" }, host.All(View + ".Camera.fieldOfView"));
            // The value text shows the same 20 as the camera.
            Assert.Equal("20", host.Get("#\"value field of view\".TextMesh.text"));
        }

        [Fact]
        public void WithTheFreeCameraOnTheRowZoomsItUpToItsMaximumZoom()
        {
            // Turned on at 65, then narrowed to 50 before opening: the row reaches 65, not 50.
            Host host = Host.Run(@"
                key B
                set #""player view"".Camera.fieldOfView 50
                " + MenuTests.Open + @"
                drag ""slider field of view"" 1.2
                get #""player view"".Camera.fieldOfView
                drag ""slider field of view"" -0.2
                get #""player view"".Camera.fieldOfView
                key B
                frames 2
                get #""player view"".Camera.fieldOfView");
            // Turning the free camera off keeps the row's field of view, not the one it puts back.
            Assert.Equal(new[] { "65", "20", "20" }, host.All(View + ".Camera.fieldOfView"));
        }

        [Fact]
        public void LeavingTurnsTheFreeCameraOffBeforePuttingBackTheFieldOfViewAtOpening()
        {
            // One step narrower (64) before the free camera goes on, which would then put 64 back.
            Host host = Host.Run(MenuTests.Open + @"
                click ""less field of view""
                key B
                drag ""slider field of view"" 0
                click ""button Leave""
                get FreeCameraController.IsFreeCameraOn
                get #""player view"".Camera.fieldOfView");
            // In the other order, turning the free camera off would leave the 64 it saw when B was
            // pressed instead of this 65.
            Assert.Equal("False", host.Get("FreeCameraController.IsFreeCameraOn"));
            Assert.Equal("65", host.Get(View + ".Camera.fieldOfView"));
        }

        [Fact]
        public void WithTheTimeSetTheSunlightFadesAsTheViewGoesUnderTheSea()
        {
            // Full (1.2 by day) at -1 and above, half at -13, none at -25 and below.
            Host host = Host.Run(MenuTests.Open + @"
                click ""more time of day""
                set #""player view"".transform.position (0,-1,0)
                frames 1
                get #sun.Light.intensity
                set #""player view"".transform.position (0,-13,0)
                frames 1
                get #sun.Light.intensity
                set #""player view"".transform.position (0,-30,0)
                frames 1
                get #sun.Light.intensity");
            // Each position set is followed by one frame before the intensity is read. -13 is half
            // of the 24 m from -1 to -25, so 1.2 halves to 0.6, and -30 lies past -25, giving 0.
            Assert.Equal(new[] { "1.2", "0.6", "0" }, host.All("#sun.Light.intensity"));
        }
    }
}
