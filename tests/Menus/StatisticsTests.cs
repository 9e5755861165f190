/*
 * Checks the statistics screen and achievement notifications. Progress is seeded through
 * ProgressManager and StatsManager before the menu starts. The first test checks the achievement
 * list's order, secret masking, progress bars and the stats tab. The second seeds full completion
 * and expects the game to unlock the completion achievement itself at start. The third checks that
 * notifications queue and still show after the queue has emptied.
 */
using System.Linq;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host;
using Host.Game;
using Xunit;

namespace Tests.Menus {

    public class StatisticsTests : MenuTestBase {

        /// <summary>
        /// Adds achievements straight into progress and saves them, so the next StartMenu loads
        /// them. This path is not StatsManager.UnlockAchievement, which the notification test uses.
        /// </summary>
        private static void Unlock(params string[] achievements) {
            foreach(string id in achievements) ProgressManager.Progress.AddAchievement(id);
            ProgressManager.Save();
        }

        [Fact]
        public void Statistics_ListUnlockedFirstMaskSecretsShowProgressAndStats() {
            Unlock("ACH_FINISH_GAME");
            StatsManager.AddStats("STAT_POINTS_COLLECTED", 30);
            StatsManager.AddStats("STAT_DEATHS", 4);
            StartMenu();
            Run("click StatisticsButton", "frames 60");

            string achievements = Program.Show();
            // One achievement of 12 (the completion one left out), no level, no challenge: 1/31.
            Assert.Contains("ProgressText: Game Progress: 3%", achievements);
            // The unlocked achievement comes first. Collector reads 30 of 100 points as 30%.
            // Locked secret achievements show question marks in place of their name and
            // description text.
            Assert.Contains("button AchievementBox(Clone)\ntext NameLabel: The End", achievements);
            Assert.Contains("NameLabel: Collector\ntext DescriptionLabel: Collect 100 points.\ntext ProgressText: 30%", achievements);
            Assert.Contains("NameLabel: ?????????\ntext DescriptionLabel: ????????????", achievements);
            Assert.DoesNotContain("Finish the Old School challenge.", achievements);

            // The stats tab shows the seeded totals, 30 points and 4 deaths.
            Run("click StatsTab");
            string stats = Program.Show();
            Assert.Contains("NameLabel: Total Collected Points:\ntext ValueLabel: 30", stats);
            Assert.Contains("NameLabel: Total Deaths:\ntext ValueLabel: 4", stats);
        }

        [Fact]
        public void FullCompletion_UnlocksItsAchievementWithItsNotification() {
            // Every level is finished with all goals and every challenge is finished. Every
            // achievement except the completion one is unlocked.
            foreach(LevelList.LevelItem level in GameAssets.LevelList.Levels) {
                ProgressManager.UpdateLevelProgress(level.LevelIdentifier, new LevelProgress(true, 5f) { Finished = true, GoalPoints = true, GoalTime = true, GoalDeaths = true });
            }
            foreach(GameChallenge challenge in GameAssets.ChallengeSettings.Challenges) {
                ProgressManager.UpdateChallengeProgress(challenge.ID, new ChallengeProgress(true, 9f, 0));
            }
            Unlock(GameAssets.AchievementSettings.Achievements.Select(a => a.AchievementID).Where(id => id != "ACH_100_FINISH_GAME").ToArray());

            string menu = StartMenu();
            // Starting the menu unlocks the completion achievement and shows its notification,
            // Completionist. Progress then reads 100%.
            Assert.True(ProgressManager.IsAchievementUnlocked("ACH_100_FINISH_GAME"));
            Assert.Contains("Title: Completionist", menu);
            Run("click StatisticsButton", "frames 60");
            Assert.Contains("ProgressText: Game Progress: 100%", Program.Show());
        }

        [Fact]
        public void Notifications_ShowOneAfterAnother_AlsoAfterTheLastHasGone() {
            // Two unlocks in a row queue up: the first shows after 60 frames, the second 240
            // frames later, and none after another 300. A later unlock still shows after the queue
            // has emptied.
            StartMenu();
            StatsManager.UnlockAchievement("ACH_5_LEVELS");
            StatsManager.UnlockAchievement("ACH_10_LEVELS");
            Assert.Contains("Title: Getting Started", Run("frames 60", "show"));
            Assert.Contains("Title: On a Roll", Run("frames 240", "show"));
            Assert.DoesNotContain("Title:", Run("frames 300", "show"));

            StatsManager.UnlockAchievement("ACH_15_LEVELS");
            Assert.Contains("Title: Rolling On", Run("frames 60", "show"));
        }
    }
}
