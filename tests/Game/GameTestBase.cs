using System;
using System.IO;
using System.Reflection;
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
            // What a new process starts with: no progress read yet, the keyboard as the device, a
            // free cursor.
            typeof(Evtenix.QuibleSphere.Managers.ProgressManager).GetField("m_Progress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Evtenix.QuibleSphere.GameInputManager.CurrentDevice = Evtenix.QuibleSphere.InputDevice.Keyboard;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            ResetJoystick();
        }

        /// <summary>The simulated joystick plugged in, at rest (the triggers' axes 2 and 5 let go).</summary>
        internal static void ResetJoystick() {
            LinuxJoystickStandIn.Install();
            LinuxJoystickStandIn.Plug();
            LinuxJoystickStandIn.Relative(0);
            for(int i = 0; i < 6; i++) LinuxJoystickStandIn.Axis(i, i == 2 || i == 5 ? -1f : 0f);
            for(int i = 0; i < 12; i++) LinuxJoystickStandIn.Button(i, false);
            LinuxJoystickStandIn.Hat(-1);
        }

        /// <summary>Every shipped level unlocked, the program started, the level picked in Select Level.</summary>
        protected static void Play(string levelName) {
            Directory.CreateDirectory(Application.persistentDataPath);
            Evtenix.QuibleSphere.Managers.ProgressManager.ResetProgress();
            foreach(Evtenix.QuibleSphere.LevelList.LevelItem level in Host.Game.GameAssets.LevelList.Levels) Evtenix.QuibleSphere.Managers.ProgressManager.SetUnlocked(level.LevelIdentifier, true);
            Program.Start("Loading");
            Run("wait 0.3", "frames 30", "click PlayButton", "frames 60", "click SelectLevelButton", "frames 30", "click " + levelName, "frames 250");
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
