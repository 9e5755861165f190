/*
 * Plays the challenge modes through the menus, using Run command strings for clicks, keys and
 * frames. Each test reads the screen from Program.Show and the saved state from ProgressManager.
 * Every test first unlocks all levels, because challenges are only offered then. Some tests seed a
 * saved run with SetChallengeContinue before opening the menu. The tests cover a speedrun carrying
 * deaths into the next level, continuing or starting over a saved run, hardcore without
 * checkpoints or restart, and old school's point rule and time limit.
 */
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host;
using Host.Game;
using Xunit;

namespace Tests.Menus {

    /// <summary>
    /// The challenges (offered once every level is unlocked) play the first two levels.
    /// </summary>
    public class ChallengesTests : MenuTestBase {

        /// <summary>
        /// List.Find returns the first challenge with this ID, or the default when none matches.
        /// </summary>
        private static GameChallenge Challenge(string id) {
            return GameAssets.ChallengeSettings.Challenges.Find(c => c.ID == id);
        }

        /// <summary>
        /// Goes to Play, then Challenges, with 60 frames after each click so each menu change can
        /// finish.
        /// </summary>
        private static void OpenChallenges() {
            StartMenu();
            Run("click PlayButton", "frames 60", "click ChallengesButton", "frames 60");
        }

        [Fact]
        public void Speedrun_PlaysItsLevelsWithoutEndMenuBetween_RecordsItsResultAndUnlocksItsAchievement() {
            UnlockAllLevels();
            OpenChallenges();
            Assert.Contains("ChallengeDifficultyLabel: Difficulty: Easy", Program.Show());

            // A death on the first level counts on through the second.
            Run("click Play", "frames 200", "key R", "frames 70", "hold W", "frames 250");
            // Key R causes one death on the first level. After that, holding W rolls through to
            // the second level. Its checkpoint text shows, the death count is still 1, and the
            // saved continue point is now level_2 with that one death.
            string second = Program.Show();
            Assert.Contains("<size=28>Stage 2</size>\\nCheckpoint", second);
            Assert.Contains("deaths 1", second);
            Assert.Equal("level_2", ProgressManager.GetChallengeContinue().LevelIdentifier);
            Assert.Equal(1, ProgressManager.GetChallengeContinue().Deaths);

            // The second level's gap needs a jump: the ball is put on its finish once it rolls.
            Run("frames 60");
            PlayerStats.Instance.transform.position = new UnityEngine.Vector3(0f, 1.5f, 20f);
            Run("frames 60", "release W");
            string end = Program.Show();
            Assert.Contains("Text: Finish Challenge", end);
            Assert.Contains("Title: Speedrunner", end);
            // Finishing records the challenge as finished with its one death and unlocks the
            // achievement. It also clears the continue record, whose level identifier becomes
            // empty.
            Assert.True(ProgressManager.GetChallengeProgress("speedrun").Finished);
            Assert.Equal(1, ProgressManager.GetChallengeProgress("speedrun").Deaths);
            Assert.True(ProgressManager.IsAchievementUnlocked("ACH_CHALLENGE_SPEEDRUN"));
            Assert.Equal("", ProgressManager.GetChallengeContinue().LevelIdentifier);
        }

        [Fact]
        public void SavedRun_OffersContinueAndWarnsBeforeStartingOver() {
            UnlockAllLevels();
            // Seeds a saved speedrun on level_2 with 2 deaths, so the panel offers Continue and
            // Start Over.
            ProgressManager.SetChallengeContinue(Challenge("speedrun"), "level_2", 3f, 2);
            OpenChallenges();
            string panel = Program.Show();
            Assert.Contains("button ContinueChallengeButton", panel);
            Assert.Contains("Text: Start Over", panel);

            // Start Over on the running challenge warns first. Playing a different one, Hardcore,
            // gives the general warning. No cancels each time, and Continue then loads level_2
            // with its 2 deaths kept.
            Run("click Start Over");
            Assert.Contains("You're already doing this challenge.", Program.Show());
            Run("click NoButton", "click Hardcore", "click Play");
            Assert.Contains("You're already doing a challenge.", Program.Show());
            Run("click NoButton", "click Speedrun", "click Continue", "frames 200");

            string level = Program.Show();
            Assert.Contains("Scene: Game", level);
            Assert.Contains("points left 1; jumps 0; deaths 2", level);
        }

        [Fact]
        public void Hardcore_ReplacesCheckpointsAndOffersNoRestart() {
            UnlockAllLevels();
            // A saved hardcore run on level_2 with no deaths.
            ProgressManager.SetChallengeContinue(Challenge("hardcore"), "level_2", 0f, 0);
            OpenChallenges();
            Run("click Hardcore", "click Continue", "frames 200");

            // Past the checkpoint's place, off the side: the ball respawns at the start.
            Run("hold W", "frames 150", "hold D", "frames 60", "release W", "release D", "frames 200");
            // X and Z are both 0.00, so the respawn happened at the level start and not at a
            // checkpoint; there is one death. No CheckpointBlock object is left in the scene.
            Assert.Matches(@"Player: \(0\.00, [0-9.]+, 0\.00\); timer [0-9.]+; points left 1; jumps 0; deaths 1", Program.Show());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<CheckpointBlock>());

            // Escape pauses. The pause menu has Resume but no Restart.
            Run("key Escape", "frames 20");
            string pause = Program.Show();
            Assert.Contains("button ResumeButton", pause);
            Assert.DoesNotContain("RestartButton", pause);
        }

        [Fact]
        public void OldSchool_FinishWaitsForEveryPointAndTheTimeoutKills() {
            UnlockAllLevels();
            OpenChallenges();
            // Selecting Old School shows its warning that the run can't be saved and resumed.
            Run("click Old School");
            Assert.Contains("<b>You can not stop and continue this challenge later!</b>", Program.Show());
            Run("click Play", "frames 200");

            // Past both points, straight through the finish: no win while points are left.
            Run("hold W", "frames 10", "release W");
            // Moves the ball to z = 12, past the finish, without collecting either point. Both
            // points are still left and no end-time text appears.
            PlayerStats.Instance.transform.position = new UnityEngine.Vector3(0f, 1.5f, 12f);
            Run("frames 20");
            string missed = Program.Show();
            Assert.Contains("points left 2", missed);
            Assert.DoesNotContain("EndTimeText", missed);

            // Back at the spawn, a touch of W starts the clock again.
            Run("frames 120", "hold W", "frames 5", "release W");

            // Checks every 30 frames, up to 150 times (4500 frames), and stops as soon as the
            // status shows dead with the timer at 0.00.
            bool timedOut = false;
            for(int i = 0; i < 150 && !timedOut; i++) timedOut = Run("frames 30", "show").Contains("dead; timer 0.00");
            Assert.True(timedOut);
        }
    }
}
