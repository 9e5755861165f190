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
            // free cursor, the engine's random numbers from their first.
            typeof(UnityEngine.Random).GetField("s_Random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Random(0));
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

        /// <summary>A level file in the Custom Levels folder, picked there from the main menu.</summary>
        protected void PlayCustom(string name, params string[] objects) {
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Directory.CreateDirectory(Evtenix.QuibleSphere.LevelManager.CustomLevelsDirectory);
            File.WriteAllBytes(Path.Combine(Evtenix.QuibleSphere.LevelManager.CustomLevelsDirectory, name + ".qsl"), Evtenix.QuibleSphere.FileUtil.ZipString("{\"ln\":\"" + name + "\",\"lt\":60,\"o\":[" + string.Join(",", objects) + "]}"));
            Program.Start("Loading");
            Run("wait 0.5", "frames 30", "click PlayButton", "frames 60", "click CustomLevelsButton", "frames 60", "click " + name, "frames 250");
        }

        /// <summary>One object of a level file (iid 0: none saved), unturned, of scale 1, with the object references given.</summary>
        protected static string Block(string id, int iid, int x, int z, string objectRefs = "") {
            return "{\"n\":\"" + id + "\",\"id\":\"" + id + "\",\"iid\":" + iid + ",\"p\":{\"x\":" + x + ",\"y\":0,\"z\":" + z + "},\"r\":{\"x\":0,\"y\":0,\"z\":0},\"s\":{\"x\":1,\"y\":1,\"z\":1},"
                + "\"ff\":[],\"v3\":[],\"of\":[" + objectRefs + "],\"cf\":[],\"tf\":[],\"sf\":[]}";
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
