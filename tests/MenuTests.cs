/*
 * Tests the photo mode button the mod adds to the game's pause-menu settings page and the panel it
 * opens, each through a script run by Host. Open, shared with the other test classes, is the
 * script that reaches the panel. The tests check that the button is added once however often the
 * page opens. Opening must hide the game's settings page, logo and mouse pointer and show the
 * game's current values. Leave, Escape and F10 must put the pause menu back. Loading, a renamed
 * part of the page, or a press on the game's own button must leave photo mode closed.
 */
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    // Opening and leaving photo mode from the game's settings page.
    public class MenuTests
    {
        /// <summary>
        /// Escape opens the pause menu, then the click presses the mod's button; the closing
        /// newline lets callers append more lines.
        /// </summary>
        internal const string Open = "key Escape\nclick \"freecam photo mode button\"\n";

        [Fact]
        public void ThePauseMenusSettingsPageGetsOnePhotoModeButton()
        {
            Host host = Host.Run(@"
                key Escape
                get #""freecam photo mode button"".transform.parent.name
                get #""freecam photo mode button"".transform.children[0].TextMesh.text
                get #settings.transform.childCount
                key Escape
                key Escape
                get #settings.transform.childCount");
            Assert.Equal("settings", host.Get("#\"freecam photo mode button\".transform.parent.name"));
            Assert.Equal("Photo Mode", host.Get("#\"freecam photo mode button\".transform.children[0].TextMesh.text"));
            // The page's child count is the same before and after Escape closes the menu and a
            // third Escape opens it again, so reopening adds no second button.
            Assert.Equal(host.Get("#settings.transform.childCount"), host.Get("#settings.transform.childCount", 1));
        }

        [Fact]
        public void ThePhotoModeButtonOpensThePanelOverTheGamesOwnValues()
        {
            Host host = Host.Run(Open + @"
                get PhotoMode.IsOpen
                get #""freecam photo panel"".transform.parent.name
                get #menu.StartMenu.settingsUI.activeSelf
                get #menu.StartMenu.logo.activeSelf
                get #menu.MouseButtonPointer.enabled
                get #""value time of day"".TextMesh.text
                get #""value field of view"".TextMesh.text
                get #""value contrast"".TextMesh.text");
            Assert.Equal("True", host.Get("PhotoMode.IsOpen"));
            // The panel hangs under the "UI camera" object, not under the settings page.
            Assert.Equal("UI camera", host.Get("#\"freecam photo panel\".transform.parent.name"));
            Assert.Equal("False", host.Get("#menu.StartMenu.settingsUI.activeSelf"));
            Assert.Equal("False", host.Get("#menu.StartMenu.logo.activeSelf"));
            Assert.Equal("False", host.Get("#menu.MouseButtonPointer.enabled"));
            // The sun's local time (global 10:00 plus the region's 2 h), the camera's field of
            // view and the game profile's contrast.
            Assert.Equal("12:00", host.Get("#\"value time of day\".TextMesh.text"));
            // The field of view is shown as a whole number, contrast with two decimals.
            Assert.Equal("65", host.Get("#\"value field of view\".TextMesh.text"));
            Assert.Equal("1.10", host.Get("#\"value contrast\".TextMesh.text"));
        }

        [Fact]
        public void LeaveClosesItAndShowsThePauseMenuAsItWas()
        {
            // Leave must restore every piece that opening hid, and leave the game in its cursor
            // menu so the pause menu is usable again.
            Host host = Host.Run(Open + @"
                click ""button Leave""
                get PhotoMode.IsOpen
                get PhotoMode.instance.panelRoot.gameObject.activeSelf
                get #settings.activeSelf
                get #logo.activeSelf
                get #menu.MouseButtonPointer.enabled
                get GameState.inCursorMenu");
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
            Assert.Equal("False", host.Get("PhotoMode.instance.panelRoot.gameObject.activeSelf"));
            Assert.Equal("True", host.Get("#settings.activeSelf"));
            Assert.Equal("True", host.Get("#logo.activeSelf"));
            Assert.Equal("True", host.Get("#menu.MouseButtonPointer.enabled"));
            Assert.Equal("True", host.Get("GameState.inCursorMenu"));
        }

        [Fact]
        public void EscapeAndF10LeaveWithoutClosingThePauseMenuWhichALaterEscapeCloses()
        {
            // F10 leaves and the click reopens the panel. Escape then leaves again, but the pause
            // menu stays (inCursorMenu true, settings shown). Only the second Escape closes the
            // menu.
            Host host = Host.Run(Open + @"
                key F10
                get PhotoMode.IsOpen
                click ""freecam photo mode button""
                key Escape
                get PhotoMode.IsOpen
                get GameState.inCursorMenu
                get #settings.activeSelf
                key Escape
                get GameState.inCursorMenu
                get Time.timeScale");
            // Both reads of IsOpen follow a leave, the first by F10 and the second by Escape.
            Assert.Equal(new[] { "False", "False" }, host.All("PhotoMode.IsOpen"));
            Assert.Equal("True", host.Get("GameState.inCursorMenu"));
            Assert.Equal("True", host.Get("#settings.activeSelf"));
            Assert.Equal("False", host.Get("GameState.inCursorMenu", 1));
            // Time scale is 1 after the last Escape: the pause menu has closed and the game runs
            // again.
            Assert.Equal("1", host.Get("Time.timeScale"));
        }

        [Fact]
        public void TheButtonDoesNothingWhileTheGameIsLoading()
        {
            // currentlyLoading is set after the pause menu is open, so only the button's press is
            // under test.
            Host host = Host.Run(@"
                key Escape
                set GameState.currentlyLoading true
                click ""freecam photo mode button""
                get PhotoMode.IsOpen
                get #settings.activeSelf");
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
            Assert.Equal("True", host.Get("#settings.activeSelf"));
        }

        [Fact]
        public void AMissingPartOfTheSettingsPageIsLoggedAndLeavesTheGameAsItWas()
        {
            // Renaming the object named bg to "background" leaves a part of the settings page that
            // opening copies impossible to find, so opening fails.
            Host host = Host.Run(@"
                key Escape
                set #bg.name background
                click ""freecam photo mode button""
                get PhotoMode.IsOpen
                get #settings.activeSelf
                get #logo.activeSelf
                get #menu.MouseButtonPointer.enabled");
            // The error is logged under the mod's name, and the settings page, logo and pointer
            // are still shown.
            Assert.Contains("[Error: Free Camera and Collision] Photo mode: a part of the game's settings page it copies is missing.", host.Output);
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
            Assert.Equal("True", host.Get("#settings.activeSelf"));
            Assert.Equal("True", host.Get("#logo.activeSelf"));
            Assert.Equal("True", host.Get("#menu.MouseButtonPointer.enabled"));
        }

        [Fact]
        public void TheButtonItWasCopiedFromKeepsItsOwnAction()
        {
            // The game's own "button", which the photo mode button copies, still prints its own
            // action and does not open photo mode.
            Host host = Host.Run(@"
                key Escape
                click ""button""
                get PhotoMode.IsOpen");
            Assert.Contains("The game's button recover acts.", host.Output);
            Assert.Equal("False", host.Get("PhotoMode.IsOpen"));
        }
    }
}
