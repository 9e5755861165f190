/*
 * Exports the menu's backdrop level into the custom levels folder and checks the custom level
 * list. An exported level is listed with its name and description, can be played to its end
 * screen, and leads back to the list. A level whose file is deleted after the list was built shows
 * an error, and the game stays in the main menu.
 */
using System.IO;
using Evtenix.QuibleSphere;
using Host;
using Xunit;

namespace Tests.Menus {

    public class CustomLevelsTests : MenuTestBase {

        /// <summary>
        /// The name plus .qsl must match the name passed to ExportLevel.
        /// </summary>
        private static string LevelFile { get { return Path.Combine(LevelManager.CustomLevelsDirectory, "Straight Run.qsl"); } }

        /// <summary>The menu's backdrop (the first level, the only one unlocked) exported into the Custom Levels folder.</summary>
        private static void ExportBackdrop() {
            // The name and description given here are what the list shows. The name also becomes
            // the file name that LevelFile builds.
            LevelManager.Instance.ExportLevel("Straight Run", "Roll ahead.", "Tester", 60f, -9.81f, 0, LevelManager.CustomLevelsDirectory);
        }

        [Fact]
        public void ExportedLevel_IsListedPlaysAndReopensTheList() {
            StartMenu();
            ExportBackdrop();
            Run("click PlayButton", "frames 60", "click CustomLevelsButton", "frames 60");
            Assert.Contains("ItemName: Straight Run\ntext ItemDescription: Roll ahead.", Program.Show());

            // Holding W for 300 frames reaches the finish; EndTimeText marks the end screen.
            Run("click Straight Run", "frames 200", "hold W", "frames 300", "release W");
            string end = Program.Show();
            Assert.Contains("Scene: Game", end);
            Assert.Contains("EndTimeText", end);

            // Leaving the end menu goes back to the main menu with the custom level list open
            // again.
            Run("click EndMenuButton", "frames 200");
            string list = Program.Show();
            Assert.Contains("Scene: MainMenu", list);
            Assert.Contains("ItemName: Straight Run", list);
            Assert.Contains("button NonSteamBackButton", list);
        }

        [Fact]
        public void MissingLevelFile_ShowsTheErrorAndStaysInTheMenu() {
            StartMenu();
            ExportBackdrop();
            Run("click PlayButton", "frames 60", "click CustomLevelsButton", "frames 60");
            // The file is deleted after the list is built, so the entry is still shown but loading
            // it fails.
            File.Delete(LevelFile);

            Run("click Straight Run", "frames 60");
            string error = Program.Show();
            Assert.Contains("Scene: MainMenu", error);
            Assert.Contains("TitleText: Error!", error);

            // Yes closes the error, and Back leads to the play menu with its NewGameButton.
            Run("click YesButton", "click NonSteamBackButton", "frames 60");
            Assert.Contains("button NewGameButton", Program.Show());
        }
    }
}
