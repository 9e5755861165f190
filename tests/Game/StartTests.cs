/*
 * Starts the program on the loading scene, waits into the main menu, and follows Play then Select
 * Level, checking each step in the printed screen until the first shipped level's name shows.
 */
using Host;
using Xunit;

namespace Tests.Game {

    public class StartTests : GameTestBase {

        [Fact]
        public void Start_OpensTheLoadingScreenThenTheMainMenuWhoseButtonsReachThePanels() {
            Program.Start("Loading");
            Assert.Contains("LoadingText: Loading", Program.Show());

            Run("wait 0.5", "frames 30");
            string menu = Program.Show();
            Assert.Contains("Scene: MainMenu", menu);
            Assert.Contains("button PlayButton", menu);

            Run("click PlayButton", "frames 60");
            Assert.Contains("button NewGameButton", Program.Show());
            Run("click SelectLevelButton", "frames 60");
            Assert.Contains("LevelNameText: First Steps", Program.Show());
        }
    }
}
