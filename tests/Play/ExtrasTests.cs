using System.IO;
using System.Linq;
using Evtenix.QuibleSphere;
using Host;
using UnityEngine;
using Xunit;

namespace Tests.Play {

    /// <summary>
    /// Replays, bug reports, input hints and rumble, the music, the cursor, colour-blind mode and
    /// the small scenes, from the program's start.
    /// </summary>
    public class ExtrasTests : Tests.Game.GameTestBase {

        private static void NewGame(params string[] settingsFirst) {
            Program.Start("Loading");
            // The wait and the frames give the main menu time to appear before the first click;
            // every start from Loading here uses this same wait.
            Run("wait 0.3", "frames 30");
            if(settingsFirst.Length > 0) {
                Run("click SettingsButton", "frames 30");
                // Settings are clicked one by one, in the order given, before returning to the
                // menu.
                foreach(string setting in settingsFirst) Run("click " + setting);
                Run("click BackButton", "frames 30");
            }
            // The 250 frames after New Game cover the intro, so the ball is in play when NewGame
            // returns.
            Run("click PlayButton", "frames 60", "click NewGameButton", "frames 250");
        }

        [Fact]
        public void Replay_AFinishedLevelIsSavedAndTheTrailerPlaysItBackFiringTheCannons() {
            NewGame();
            // The pause and resume happen partway through the run, and the finish is reached
            // during the 400 frames after.
            Run("hold W", "frames 60", "key Escape", "frames 5", "click ResumeButton", "frames 400", "release W");
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "Replays", "replay0.json")));
            // Quit ends the first run before Program.Start runs the Trailer scene in the same
            // process.
            EngineLoop.Quit();

            Program.Start("Trailer");
            Run("frames 60");
            // Playback starts at the spawn point, 3.5 units above the origin.
            Assert.Equal(new Vector3(0f, 3.5f, 0f), PlayerStats.Instance.transform.position);
            // Past the trigger that fires the cannons, while the replay still sets the position: once
            // it has run out, a cannon ball may knock the ball anywhere.
            Run("frames 150");
            Assert.True(PlayerStats.Instance.transform.position.z > 5f);
            Assert.Contains("cannon balls flying 1", Program.Show());
        }

        [Fact]
        public void Replay_KeepsOnlyTheAttemptThatFinished() {
            NewGame();
            // The first attempt moves sideways with D and is restarted; the second goes straight
            // ahead with W. An x of 0 in every saved position therefore shows that only the
            // finished attempt was written.
            Run("hold D", "frames 20", "release D", "key Escape", "frames 5", "click RestartButton", "frames 300", "hold W", "frames 400", "release W");
            byte[] file = File.ReadAllBytes(Path.Combine(Application.dataPath, "Replays", "replay0.json"));
            // The replay file is zipped JSON, so it is unzipped before parsing.
            Assert.All(JsonUtility.FromJson<ReplayManager.Replay>(FileUtil.UnZipString(file)).Positions, position => Assert.Equal(0f, position.x));
        }

        [Fact]
        public void BugReport_PausesSubmitsOnlyWithSummaryAndDescriptionAndWritesTheReport() {
            NewGame();
            Run("key F12", "frames 30");
            // F12 opens the report form with the game paused at time scale 0.
            Assert.Equal(0f, Time.timeScale);
            Assert.DoesNotContain("button SubmitButton", Program.Show());
            Run("type SummaryField Ball sinks");
            // Submit stays hidden while only the summary is filled in.
            Assert.DoesNotContain("button SubmitButton", Program.Show());
            Run("type DescriptionField The ball sinks into the first block.");
            Run("click SubmitButton", "frames 5");
            Assert.Equal(1f, Time.timeScale);
            // The first report is expected as report-1 with screenshot 0, in persistentDataPath
            // rather than dataPath.
            string report = File.ReadAllText(Path.Combine(Application.persistentDataPath, "BugReports", "report-1.json"));
            Assert.Contains("\"Summary\": \"Ball sinks\"", report);
            Assert.Contains("The ball sinks into the first block.", report);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "BugReports", "report-1-screenshot-0.png")));
        }

        [Fact]
        public void Hints_ShowTheGamepadGlyphsOnlyWhileTheGamepadIsUsed() {
            Program.Start("Loading");
            Run("wait 0.3", "frames 30", "click PlayButton", "frames 60", "click SelectLevelButton", "frames 30");
            Assert.DoesNotContain("ButtonsText", Program.Show());
            // The button is released after two frames. The glyph line checked next must already
            // show from that press.
            LinuxJoystickStandIn.Button(2, true);
            Run("frames 2");
            LinuxJoystickStandIn.Button(2, false);
            Assert.Contains("text ButtonsText: <sprite name=\"ActionBottomRow1\">Play  <sprite name=\"ActionBottomRow2\">Back", Program.Show());
            // Pressing a keyboard key makes the keyboard the input in use again, so the hint line
            // goes.
            Run("key A", "frames 2");
            Assert.DoesNotContain("ButtonsText", Program.Show());
        }

        [Fact]
        public void Rumble_ReachesThePadOnDeathUnlessVibrationIsOffInTheSettings() {
            NewGame();
            // The stick pushes forward for 20 frames first, so the pad has been used before R
            // kills the ball.
            LinuxJoystickStandIn.Axis(1, -1f);
            Run("frames 20");
            LinuxJoystickStandIn.Axis(1, 0f);
            Run("key R", "frames 2");
            // A death sends full strength to the first motor and nothing to the second. A second
            // later both are back at 0.
            Assert.Contains("rumble 65535 0", Program.Show());
            Run("wait 1");
            Assert.Contains("rumble 0 0", Program.Show());
            EngineLoop.Quit();

            // The second start clicks the vibration setting first, and the same death then only
            // ever sends 0 0.
            NewGame("Controller Vibrations");
            LinuxJoystickStandIn.Axis(1, -1f);
            Run("frames 20");
            LinuxJoystickStandIn.Axis(1, 0f);
            Run("key R", "frames 2");
            Assert.Contains("rumble 0 0", Program.Show());
        }

        [Fact]
        public void Level_TicksUnderTenSecondsLocksTheCursorAndShowsColourBlindPickups() {
            NewGame("Color Blind Mode");
            // This cursor state applies while playing; the Escape below shows the cursor freed.
            Assert.Contains("Cursor: hidden, Locked; colour-blind pickups 2", Program.Show());
            // A tap on A starts the level timer, so the 2900 frames count from there. The search
            // includes the newline so that a volume beginning with 0, such as 0.5, does not match.
            Run("hold A", "frames 3", "release A", "frames 2900");
            Assert.Contains("ticking volume 0\n", Program.Show());
            Run("frames 300");
            Assert.DoesNotContain("ticking volume 0\n", Program.Show());
            Run("key Escape", "frames 5");
            // Escape pauses the game and shows the cursor again, unlocked.
            Assert.Contains("Cursor: shown, None", Program.Show());
        }

        [Fact]
        public void LoadSceneTester_SpaceLoadsTheMainMenu() {
            Program.Start("LoadSceneTester");
            // In LoadSceneTester, Space loads the main menu within five frames.
            Run("key Space", "frames 5");
            Assert.Contains("Scene: MainMenu", Program.Show());
        }
    }
}
