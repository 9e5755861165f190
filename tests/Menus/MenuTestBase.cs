using System.IO;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.Managers;
using Host;
using Host.Game;

namespace Tests.Menus {

    /// <summary>
    /// Starts the program and waits for its main menu. The game keeps its level folders under the
    /// user's documents, which lie in the test's HOME.
    /// </summary>
    public abstract class MenuTestBase : Tests.Game.GameTestBase {

        protected MenuTestBase() {
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
        }

        protected static string ProgressFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "progress.json"); } }

        protected static string StartMenu() {
            Program.Start("Loading");
            Run("wait 0.5", "frames 30");
            return Program.Show();
        }

        protected static void UnlockAllLevels() {
            foreach(LevelList.LevelItem level in GameAssets.LevelList.Levels) ProgressManager.SetUnlocked(level.LevelIdentifier, true);
        }
    }
}
