using System;
using System.IO;
using Host;
using UnityEngine;

namespace Tests.Game {

    /// <summary>
    /// Starts the program as the README does, in folders of its own, and ends it after the test.
    /// </summary>
    public abstract class GameTestBase : IDisposable {

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "qs-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTestBase() {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
            Application.rootFolder = Path.Combine(Folder, "data");
            PlayerPrefs.Reload();
            Evtenix.QuibleSphere.Managers.ProgressManager.Reload();
        }

        protected static string Run(params string[] commands) {
            string last = null;
            foreach(string command in commands) last = Program.Execute(command) ?? last;
            return last;
        }

        public void Dispose() {
            EngineLoop.Quit();
            try { Directory.Delete(Folder, true); } catch(IOException) { }
        }
    }
}
