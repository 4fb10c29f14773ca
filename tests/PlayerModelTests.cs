/*
 * These tests check how the mod connects to Player Model when the host runs with the
 * --player-model option: the Photo Mode entry in the pause menu, how Escape and the pause key
 * claim are handled, and the body checkbox. Each test builds a script of key presses, clicks,
 * sets, gets and frame steps, runs it through Host.Run, and then checks the recorded values. Get
 * reads one value. All returns each value a path got, in script order. Count counts matching lines
 * in the output. The last test leaves the option out and checks that none of this is connected.
 */
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // Player Model: the Photo Mode entry in its pause menu, the pause key claim and the body.
    public class PlayerModelTests
    {
        /// <summary>
        /// Escape brings up the pause menu and the click opens Photo Mode from its entry, so tests
        /// that add to this string start inside Photo Mode.
        /// </summary>
        private const string Open = "key Escape\nclick \"entry freecam_photomode\"\n";

        [Fact]
        public void ItsPauseMenuHasThePhotoModeEntryWhichOpensAndLeavesBackToThatMenu()
        {
            Host host = Host.Run(@"
                key Escape
                get ModPauseMenu.entries[0].Order
                get #""entry freecam_photomode"".TextMesh.text
                get #settings.transform.children
                click ""entry freecam_photomode""
                get PhotoMode.IsOpen
                get ModPauseMenu.page.activeSelf
                click ""button Leave""
                get ModPauseMenu.page.activeSelf
                get #menu.StartMenu.settingsUI.activeSelf", "--player-model");
            Assert.Equal("200", host.Get("ModPauseMenu.entries[0].Order"));
            Assert.Equal("Photo Mode", host.Get("#\"entry freecam_photomode\".TextMesh.text"));
            // With the option on, Photo Mode is reached through the pause-menu entry, so the
            // settings panel must not hold the mod's own button.
            Assert.DoesNotContain("freecam photo mode button", host.Get("#settings.transform.children"));
            Assert.Equal("True", host.Get("PhotoMode.IsOpen"));
            // The first get happens while Photo Mode is open and the second after Leave, so the
            // page is hidden and then shown again.
            Assert.Equal(new[] { "False", "True" }, host.All("ModPauseMenu.page.activeSelf"));
            // Leave goes back to the pause menu, so the start menu's settings panel stays closed.
            Assert.Equal("False", host.Get("#menu.StartMenu.settingsUI.activeSelf"));
        }

        [Fact]
        public void EscapeLeavesWithoutActingOnThePauseMenu()
        {
            // The second Escape closes only Photo Mode, while the cursor menu and the pause page
            // stay up.
            Host host = Host.Run(Open + @"
                key Escape
                get PhotoMode.IsOpen
                get GameState.inCursorMenu
                get ModPauseMenu.page.activeSelf", "--player-model");
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
            Assert.Equal("True", host.Get("GameState.inCursorMenu"));
            Assert.Equal("True", host.Get("ModPauseMenu.page.activeSelf"));
        }

        [Fact]
        public void AClaimOnThePauseKeySetBeforePhotoModeConnectedStillHolds()
        {
            // The claim is set before Escape is pressed, so Escape must not put the game into a
            // cursor menu.
            Host host = Host.Run(@"
                set PauseMenuPatches.ExtraPauseKeyClaim true
                key Escape
                get GameState.inCursorMenu", "--player-model");
            Assert.Equal("False", host.Get("GameState.inCursorMenu"));
        }

        [Fact]
        public void HideThePlayersBodyHidesAndShowsItAndLeavingShowsItAgain()
        {
            Host host = Host.Run(Open + @"
                get #""checkbox hide the player's body"".MeshRenderer.sharedMaterial.name
                click ""checkbox hide the player's body""
                get PlayerModel.Body.Instance.activeSelf
                click ""checkbox hide the player's body""
                get PlayerModel.Body.Instance.activeSelf
                click ""checkbox hide the player's body""
                get #""mark hide the player's body"".TextMesh.text
                click ""button Leave""
                get PlayerModel.Body.Instance.activeSelf", "--player-model");
            Assert.Equal("plate on", host.Get("#\"checkbox hide the player's body\".MeshRenderer.sharedMaterial.name"));
            // The three clicks hide, show and hide again; after Leave the last value is True.
            Assert.Equal(new[] { "False", "True", "True" }, host.All("PlayerModel.Body.Instance.activeSelf"));
            // After the odd third click the box is checked again, so its mark reads X.
            Assert.Equal("X", host.Get("#\"mark hide the player's body\".TextMesh.text"));
        }

        [Fact]
        public void WithoutABodyTheCheckboxIsDimmedAndCannotBePressed()
        {
            // The body is removed before Photo Mode opens, so the click that follows should change
            // nothing.
            Host host = Host.Run(@"
                set PlayerModel.Body null
                " + Open + @"
                click ""checkbox hide the player's body""
                get #""checkbox hide the player's body"".MeshRenderer.sharedMaterial.name
                get #""mark hide the player's body"".TextMesh.text
                get PhotoMode.instance.bodyHidden", "--player-model");
            Assert.Equal("plate off", host.Get("#\"checkbox hide the player's body\".MeshRenderer.sharedMaterial.name"));
            Assert.Equal(string.Empty, host.Get("#\"mark hide the player's body\".TextMesh.text"));
            Assert.Equal("False", host.Get("PhotoMode.instance.bodyHidden"));
        }

        [Fact]
        public void TheBodyIsKeptVisibleOnceWhileTheFreeCameraIsOnAndTheBoatCameraOff()
        {
            Host host = Host.Run(Open + @"
                key B
                frames 5
                set BoatCamera.on true
                frames 5
                set BoatCamera.on false
                frames 5
                key B
                frames 5", "--player-model");
            // On with the free camera, off for the boat camera, on again, off with the free camera.
            Assert.Equal(2, host.Count("Player Model: body forced visible True"));
            Assert.Equal(2, host.Count("Player Model: body forced visible False"));
            // The first True line must come before the first False line, matching the on, off, on,
            // off order.
            Assert.True(host.Output.IndexOf("visible True") < host.Output.IndexOf("visible False"));
        }

        [Fact]
        public void WithoutPlayerModelNothingIsConnected()
        {
            // This uses MenuTests.Open and leaves out --player-model, so no line containing Player
            // Model may appear in the output.
            Host host = Host.Run(MenuTests.Open + @"
                key B
                frames 5
                get PhotoMode.UsesPlayerModelMenu
                get #""checkbox hide the player's body"".MeshRenderer.sharedMaterial.name");
            Assert.Equal("False", host.Get("PhotoMode.UsesPlayerModelMenu"));
            Assert.Equal("plate off", host.Get("#\"checkbox hide the player's body\".MeshRenderer.sharedMaterial.name"));
            Assert.Equal(0, host.Count("Player Model"));
        }
    }
}
