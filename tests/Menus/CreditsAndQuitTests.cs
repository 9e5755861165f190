/*
 * Checks that the credits screen shows its text and that Back returns to the menu. Also checks
 * that Quit asks first: No leaves Application.quitRequested false, and Yes then sets it.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests.Menus {

    public class CreditsAndQuitTests : MenuTestBase {

        [Fact]
        public void Credits_ShowTheirText() {
            StartMenu();
            Run("click CreditsButton", "frames 60");
            // Show writes a text's own line breaks as a backslash followed by n, so the literal
            // escapes the backslash. Real newlines separate the entries.
            Assert.Contains("CreditsText: <u>Lead Developer</u>\\nEvtenix\\n\\n<u>Lead Designer</u>", Program.Show());
            Run("click BackButton", "frames 60");
            Assert.Contains("button CreditsButton", Program.Show());
        }

        [Fact]
        public void Quit_AsksThenQuits() {
            StartMenu();
            Run("click QuitButton");
            Assert.Contains("MessageText: Are you sure you want to quit?", Program.Show());
            Run("click NoButton");
            Assert.False(Application.quitRequested);
            Run("click QuitButton", "click YesButton");
            Assert.True(Application.quitRequested);
        }
    }
}
