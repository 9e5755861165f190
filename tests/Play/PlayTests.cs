using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host;
using UnityEngine;
using Xunit;

namespace Tests.Play {

    /// <summary>
    /// Playing a level from the main menu, as the README starts the program.
    /// </summary>
    public class PlayTests : Tests.Game.GameTestBase {

        private static PlayerStats Player { get { return PlayerStats.Instance; } }
        private static GameController Game { get { return GameController.Instance; } }

        [Fact]
        public void NewGame_PlaysTheIntroAndPutsTheBallOnTheSpawnPoint() {
            Program.Start("Loading");
            // 80 frames after New Game land on the stage title; the 170 frames below end the
            // intro.
            Run("wait 0.3", "frames 30", "click PlayButton", "frames 60", "click NewGameButton", "frames 80");
            // The dump shows the title's line break as a literal backslash and n, so the pattern
            // escapes the backslash.
            Assert.Contains("Stage 1</size>\\nFirst Steps", Program.Show());
            Run("frames 170");
            // The spawn point is at the origin with the ball resting 3.5 units up. The same
            // position is checked after a restart and in the trailer.
            Assert.Equal(new Vector3(0f, 3.5f, 0f), Player.transform.position);
            Assert.Contains("PointsText: 2", Program.Show());
        }

        [Fact]
        public void Moving_RollsTheBallAndJumpSpendsAJumpOnlyOnTheGround() {
            Play("First Steps");
            Run("hold W", "frames 30", "release W");
            Assert.True(Player.transform.position.z > 0.5f);
            float z = Player.transform.position.z;
            // Axis 1 at -1 is the stick pushed forward, and it moves the ball on in z like W does.
            LinuxJoystickStandIn.Axis(1, -1f);
            Run("frames 30");
            LinuxJoystickStandIn.Axis(1, 0f);
            Assert.True(Player.transform.position.z > z + 0.5f);

            // These frames let the ball settle on the ground so the jump counts as from the
            // ground.
            Run("frames 60");
            Player.JumpsAmount = 1;
            Run("key Space", "frames 3");
            Assert.Equal(0, Player.JumpsAmount);
            Assert.True(Player.Controller.Rig.velocity.y > 0f);
            // A second Space while the ball is still rising spends nothing, so the count set back
            // to 1 stays 1.
            Player.JumpsAmount = 1;
            Run("key Space");
            Assert.Equal(1, Player.JumpsAmount);

            float yaw = CameraController.Instance.transform.eulerAngles.y;
            Run("hold E", "frames 30", "release E");
            Assert.NotEqual(yaw, CameraController.Instance.transform.eulerAngles.y);
            Run("frames 60");
            yaw = CameraController.Instance.transform.eulerAngles.y;
            // The second mouse position is 240 pixels to the right of the first, a horizontal move
            // for the camera to turn by.
            Run("mouse 960 540", "frames 2", "mouse 1200 540", "frames 30");
            Assert.NotEqual(yaw, CameraController.Instance.transform.eulerAngles.y);
        }

        [Fact]
        public void RollingOffAnEdge_LeavesAJumpOnlyForItsShortAirTime() {
            Play("First Steps");
            Player.JumpsAmount = 1;
            // After 40 frames of falling past the edge, the short air-time window has passed.
            // Space then spends no jump, and the ball keeps falling.
            Run("hold D", "frames 30", "release D", "frames 40", "key Space", "frames 2");
            Assert.Equal(1, Player.JumpsAmount);
            Assert.True(Player.Controller.Rig.velocity.y < 0f);
        }

        [Fact]
        public void CustomLevel_ObjectsWithoutASavedIdLoadBesideSavedIds() {
            // Both blocks must load: the dump shows the ball over the spawn point, and the level
            // holds two objects.
            PlayCustom("Old Level", Block("spawnpoint", 0, 0, 0), Block("finish", 1, 0, 4));
            Assert.Contains("Player: (0.00, 3.50, 0.00)", Program.Show());
            Assert.Equal(2, LevelManager.Instance.Objects.Count);
        }

        [Fact]
        public void Timer_StartsAtTheFirstMoveAndPointsLeftGoDown() {
            Play("First Steps");
            Run("frames 60");
            // With no move yet, the timer stays at its full 60 seconds after 60 frames.
            Assert.Equal(60f, (float)Game.LevelTimer);
            Run("hold W", "frames 100");
            Assert.True(Game.LevelTimer < 60f);
            // Points left drop from 2 to 1 once the rolling ball takes the first pickup.
            Assert.Equal(1, (int)Game.CurrentPoints);
            Assert.Contains("PointsText: 1", Program.Show());
        }

        [Fact]
        public void Restart_KillsAndTheBallComesBackAtTheSpawnWithTheTimerRestored() {
            Play("First Steps");
            // R kills the ball at once, and the 70 frames below are enough for it to respawn.
            Run("hold W", "frames 20", "release W", "key R");
            Assert.True(Player.Dead);
            Assert.Equal(1, (int)Game.Deaths);
            Run("frames 70");
            Assert.False(Player.Dead);
            Assert.Equal(new Vector3(0f, 3.5f, 0f), Player.transform.position);
            // Restarting also puts the timer back to 60 seconds.
            Assert.Equal(60f, (float)Game.LevelTimer);
        }

        [Fact]
        public void Checkpoint_KeepsThePointsTakenAndIsWhereTheBallComesBack() {
            Play("Checkpoint");
            // 240 frames of W pass the checkpoint and end in one death. After the respawn the
            // points taken stay taken, and the ball returns past z 6 rather than to the start.
            Run("hold W", "frames 240", "release W");
            Assert.Equal(1, (int)Game.Deaths);
            Run("frames 70");
            Assert.Equal(0, (int)Game.CurrentPoints);
            Assert.True(Player.transform.position.z > 6f);
        }

        [Fact]
        public void Finish_SavesTheLevelsProgressAndShowsTheEndScreen() {
            Play("First Steps");
            // 400 frames of W reach the finish with both points and no death, which meets all
            // three goals.
            Run("hold W", "frames 400", "release W");
            string end = Program.Show();
            Assert.Contains("EndTimeText:", end);
            Assert.Contains("Got all points", end);
            LevelProgress progress = ProgressManager.GetLevelProgress("level_1");
            Assert.True(progress.Finished);
            Assert.True(progress.GoalPoints && progress.GoalDeaths && progress.GoalTime);
            Assert.True(progress.BestTime > 0f);
            Assert.Equal("level_2", ProgressManager.GetContinue());
            // The stat counts the two points taken in this run.
            Assert.Equal(2, StatsManager.GetInt("STAT_POINTS_COLLECTED"));

            // Replaying resets the points to 2. Finishing again and clicking Next then opens stage
            // 2.
            Run("click EndReplayButton", "frames 300");
            Assert.Contains("PointsText: 2", Program.Show());
            Run("hold W", "frames 400", "release W", "click EndNextButton", "frames 80");
            Assert.Contains("Stage 2</size>\\nCheckpoint", Program.Show());
        }

        [Fact]
        public void Continue_PlaysTheNextLevelAndSelectLevelShowsTheGoals() {
            Play("First Steps");
            Run("hold W", "frames 400", "release W", "click EndMenuButton", "frames 120");
            Assert.Contains("Scene: MainMenu", Program.Show());
            Run("click SelectLevelButton", "frames 30");
            var button = Object.FindObjectsOfType<Evtenix.QuibleSphere.UI.MainMenu.LevelButton>()[0];
            // A white points icon on level 1's button marks that goal as met. The icon field is
            // private, so it is read through Wiring.
            Assert.Equal(Color.white, ((UnityEngine.UI.Image)Host.Game.Wiring.Get(button, "m_PointsGoalIcon")).color);
            // Continue opens level_2, the level GetContinue gave after the finish.
            Run("click CloseButton", "frames 60", "click ContinueButton", "frames 80");
            Assert.Contains("Stage 2</size>\\nCheckpoint", Program.Show());
        }

        [Fact]
        public void LastLevel_FirstFinishShowsTheClosingTextAndUnlocksItsAchievement() {
            Play("Hazards");
            // Setting the position skips the hazards, so the level ends with no death recorded.
            Player.transform.position = new Vector3(0f, 1.5f, 18f);
            Run("frames 60");
            Assert.True(StatsManager.GetInt("STAT_DEATHS") == 0 && ProgressManager.IsAchievementUnlocked("ACH_FINISH_GAME"));
            Run("click Finish Game", "frames 60");
            Assert.Contains("Thanks for playing!", Program.Show());
        }

        [Fact]
        public void Pause_StopsTheTimerUntilResume() {
            Play("First Steps");
            Run("hold W", "frames 20", "release W", "key Escape", "frames 5");
            Assert.Contains("button ResumeButton", Program.Show());
            // The timer is read once the game is paused, and it must be unchanged 60 frames later.
            float timer = Game.LevelTimer;
            Run("frames 60");
            Assert.Equal(timer, (float)Game.LevelTimer);
            Run("click ResumeButton", "frames 30");
            // After Resume the pause menu and its button are gone from the dump.
            Assert.DoesNotContain("ResumeButton", Program.Show());
        }
    }
}
