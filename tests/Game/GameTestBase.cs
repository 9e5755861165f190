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
            // What a new process starts with: the keyboard as the device, a free cursor.
            Evtenix.QuibleSphere.GameInputManager.CurrentDevice = Evtenix.QuibleSphere.InputDevice.Keyboard;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            LinuxJoystickStandIn.Install();
            LinuxJoystickStandIn.Plug();
            for(int i = 0; i < 6; i++) LinuxJoystickStandIn.Axis(i, i == 2 || i == 5 ? -1f : 0f);
            for(int i = 0; i < 12; i++) LinuxJoystickStandIn.Button(i, false);
            LinuxJoystickStandIn.Hat(-1);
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
