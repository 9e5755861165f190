/*
 * A progress.json that isn't valid JSON, written before startup, gives a corrupt-save dialog. The
 * main menu and the backdrop level's objects still load, and the file is rewritten with reset
 * progress in which only level_1 is unlocked. A gamepad finds Yes selected, and clicking it closes
 * the dialog.
 */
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

            string menu = StartMenu();
            Assert.Contains("TitleText: Corrupt save file!", menu);
            Assert.Contains("button PlayButton", menu);
            Assert.NotEmpty(LevelManager.Instance.Objects);

            // The old content is gone and not every level is unlocked, so progress was reset and
            // saved.
            Assert.DoesNotContain("not progress", File.ReadAllText(ProgressFile));
            Assert.False(ProgressManager.AllLevelsUnlocked());
            Assert.True(ProgressManager.GetLevelProgress("level_1").Unlocked);

            // A gamepad finds the dialog's answer selected.
            Run("pad button 0 1", "frames 2", "pad button 0 0", "frames 5");
            Assert.Contains("selected: YesButton", Program.Show());
            // Clicking Yes closes the dialog.
            Run("click YesButton");
            Assert.DoesNotContain("Corrupt save file!", Program.Show());
        }
    }
}
