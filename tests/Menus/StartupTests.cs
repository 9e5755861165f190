using System.IO;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host;
using Xunit;

namespace Tests.Menus {

    public class StartupTests : MenuTestBase {

        [Fact]
        public void CorruptProgress_ShowsItsDialogResetsProgressAndLoadsTheBackdrop() {
            File.WriteAllText(ProgressFile, "{ not progress");
            ProgressManager.Reload();

            string menu = StartMenu();
            Assert.Contains("TitleText: Corrupt save file!", menu);
            Assert.Contains("button PlayButton", menu);
            Assert.NotEmpty(LevelManager.Instance.Objects);

            ProgressManager.Reload();
            Assert.False(ProgressManager.AllLevelsUnlocked());
            Assert.True(ProgressManager.GetLevelProgress("level_1").Unlocked);

            Run("click YesButton");
            Assert.DoesNotContain("Corrupt save file!", Program.Show());
        }
    }
}
