using Xunit;

namespace FreeCameraAndCollision.Tests
{
    public class MenuTests
    {
        private const string Open = "key Escape\nclick \"freecam photo mode button\"\n";

        [Fact]
        public void TheSettingsPageGetsOnePhotoModeButtonThatOpensPhotoModeOverTheGamesValues()
        {
            Host host = Host.Run(Open + @"
            get PhotoMode.IsOpen
            get #""freecam photo panel"".activeInHierarchy
            get #""value time of day"".TextMesh.text
            get #""value field of view"".TextMesh.text
            get #logo
            get #menu.MouseButtonPointer.enabled
            ");
            Assert.Equal("True", host.Get("PhotoMode.IsOpen"));
            Assert.Equal("True", host.Get("#\"freecam photo panel\".activeInHierarchy"));
            Assert.Equal("12:00", host.Get("#\"value time of day\".TextMesh.text"));
            Assert.Equal("65", host.Get("#\"value field of view\".TextMesh.text"));
        }
    }
}
