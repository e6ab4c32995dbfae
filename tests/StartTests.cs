/*
 * Plays a scripted session that prints the screen, clicks Options, waits and prints it again, then
 * checks the menu buttons, the Options sliders and that no exception text appears.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void MenuShowsItsButtonsThenOptionsShowsItsSliders()
        {
            string output = Play.Run("screen", "click Options", "wait 1", "screen");
            // Only the text before the click is kept, so the button checks see the first screen
            // alone.
            string menu = output.Substring(0, output.IndexOf("> click Options"));
            Assert.Contains("scene 0 Menu", menu);
            foreach (var button in new[] { "Host", "Join", "Solo", "Options", "Quit" })
                Assert.Contains("| Button", Play.Line(menu, button));
            // The second screen, after the click, must be the Options Menu.
            Assert.Contains("scene 4 Options Menu", Play.LastScreen(output));
            foreach (var slider in new[] { "SFX", "Music", "Master" })
                Assert.Contains("| Slider 1", Play.Line(output, slider));
            Assert.DoesNotContain("Exception", output);
        }
    }
}
