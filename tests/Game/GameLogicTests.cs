using System.Collections.Generic;
using System.IO;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host.Game;
using UnityEngine;
using Xunit;

namespace Tests.Game {

    /// <summary>
    /// The game's own rules under its jobs: progress saved and read back, achievements, the
    /// exported level format, the update manager.
    /// </summary>
    public class GameLogicTests : GameTestBase {

        private static string ProgressFile { get { return Path.Combine(Application.persistentDataPath, "progress.json"); } }

        [Fact]
        public void Progress_RoundTripsThroughItsFile() {
            Assert.Equal(-1f, ProgressManager.GetLevelProgress("level_1").BestTime);

            ProgressManager.SetUnlocked("level_1", true);
            LevelProgress progress = ProgressManager.GetLevelProgress("level_1");
            progress.BestTime = 12.5f;
            progress.GoalPoints = true;
            ProgressManager.UpdateLevelProgress("level_1", progress);
            ProgressManager.SetContinue("level_2");
            ProgressManager.SetChallengeContinue(GameAssets.ChallengeSettings.Challenges[0], "level_3", 40f, 2);
            ProgressManager.UpdateChallengeProgress("speedrun", new ChallengeProgress(true, 99f, 1));

            ProgressManager.Reload();
            LevelProgress read = ProgressManager.GetLevelProgress("level_1");
            Assert.True(read.Unlocked);
            Assert.True(read.GoalPoints);
            Assert.Equal(12.5f, read.BestTime);
            Assert.Equal("level_2", ProgressManager.GetContinue());
            Assert.Equal("level_3", ProgressManager.GetChallengeContinue().LevelIdentifier);
            Assert.Equal(40f, ProgressManager.GetChallengeContinue().Time);
            Assert.True(ProgressManager.GetChallengeProgress("speedrun").Finished);
        }

        [Fact]
        public void CorruptProgress_ThrowsIOExceptionUntilReset() {
            File.WriteAllText(ProgressFile, "{ not progress");
            ProgressManager.Reload();
            Assert.Throws<IOException>(() => ProgressManager.AllLevelsUnlocked());

            ProgressManager.ResetProgress();
            Assert.False(ProgressManager.AllLevelsUnlocked());
            foreach(LevelList.LevelItem level in GameAssets.LevelList.Levels) ProgressManager.SetUnlocked(level.LevelIdentifier, true);
            Assert.True(ProgressManager.AllLevelsUnlocked());
        }

        [Fact]
        public void Achievement_FiresOnlyOnItsFirstUnlockAndStats_Add() {
            var unlocked = new List<string>();
            System.Action<string> handler = unlocked.Add;
            StatsManager.OnAchievementUnlocked += handler;
            try {
                StatsManager.UnlockAchievement("ACH_5_LEVELS");
                StatsManager.UnlockAchievement("ACH_5_LEVELS");
            } finally {
                StatsManager.OnAchievementUnlocked -= handler;
            }
            Assert.Equal(new[] { "ACH_5_LEVELS" }, unlocked);

            StatsManager.AddStats("STAT_DEATHS", 2);
            StatsManager.AddStats("STAT_DEATHS", 3);
            ProgressManager.Reload();
            Assert.True(ProgressManager.IsAchivemenetUnlocked("ACH_5_LEVELS"));
            Assert.Equal(5, StatsManager.GetInt("STAT_DEATHS"));
        }

        [Fact]
        public void ExportedLevel_IsCompressedAndLoadsBackWithItsObjects() {
            var holder = new GameObject("Level");
            holder.SetActive(false);
            LevelManager level = Wiring.Set(holder.AddComponent<LevelManager>(), "m_ObjectList", Prefabs.ObjectList);
            holder.SetActive(true);
            level.LoadLevel(Wiring.Text("Levels/level_1.json"));
            int count = level.Objects.Count;

            level.ExportLevel("Export: Test", "A test", "Tests", 45f, -9.81f, 2);
            string path = Path.Combine(LevelManager.MyExportsDirectory, "Export Test.qsl");
            Assert.True(File.Exists(path));
            Assert.Contains("\"ln\":\"Export Test\"", FileUtil.UnZipString(File.ReadAllBytes(path)));

            level.NewLevel();
            Assert.Empty(level.Objects);
            level.LoadExportedLevel(path);
            Assert.Equal(count, level.Objects.Count);
            Assert.Equal(45f, level.GetExportedLevelData(path).LevelTime);
        }

        [Fact]
        public void UpdateManager_SkipsWhatIsRemovedAndStartsWhatIsAddedDuringAPass() {
            var calls = new List<string>();
            var b = new Counter("b", calls);
            var d = new Counter("d", calls);
            var a = new Counter("a", calls, () => { UpdateManager.RemoveUpdate(b); UpdateManager.AddUpdate(d); });
            UpdateManager.AddUpdate(a);
            UpdateManager.AddUpdate(b);
            try {
                EngineLoop.RunFrame(1f / 60f);
                Assert.Equal(new[] { "a" }, calls);
                calls.Clear();
                EngineLoop.RunFrame(1f / 60f);
                Assert.Equal(new[] { "a", "d" }, calls);
            } finally {
                UpdateManager.RemoveUpdate(a);
                UpdateManager.RemoveUpdate(d);
            }
        }

        private class Counter : IUpdate {
            private readonly string _name;
            private readonly List<string> _calls;
            private readonly System.Action _onUpdate;

            public Counter(string name, List<string> calls, System.Action onUpdate = null) {
                _name = name;
                _calls = calls;
                _onUpdate = onUpdate;
            }

            public void GameUpdate() {
                _calls.Add(_name);
                if(_onUpdate != null) _onUpdate();
            }
        }
    }
}
