/*
 * Drives the settings menu through the host. A corrupt settings.json falls back to defaults. Each
 * control is then changed and checked against what it applies to: vsync, the bloom effect, the
 * audio mixer, the camera's field of view and the screen width. The file written on Back is
 * compared exactly, and a restart reloads it. A second test remaps a key and a gamepad button and
 * checks that both stay after a restart. Files live in Application.persistentDataPath.
 */
using System.IO;
using Evtenix.QuibleSphere;
using Host;
using Host.Game;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Tests.Menus {

    public class SettingsTests : MenuTestBase {

        private static string DataFile(string name) { return Path.Combine(Application.persistentDataPath, name); }

        private static void OpenSettings() {
            StartMenu();
            Run("click SettingsButton", "frames 60");
        }

        /// <summary>The engine quits and the program starts again.</summary>
        private static void Restart() {
            // Quitting the engine loop and starting again makes the game load its saved files
            // afresh.
            EngineLoop.Quit();
            OpenSettings();
        }

        [Fact]
        public void Settings_StartFromDefaultsForABadFile_ApplyAndAreSavedOnBack() {
            // Bad JSON must not stop startup: the field-of-view slider shows the default 50 within
            // 40..60.
            File.WriteAllText(DataFile("settings.json"), "{ not settings");
            OpenSettings();
            Assert.Contains("slider Slider: 50 (40..60)\ntext Label: Field Of View", Program.Show());

            try {
                // Each click flips a toggle. One arrow key moves each slider one step, giving the
                // values in the expected JSON below: FOV 51, each volume 0.9, mouse sensitivity
                // 7.9 and controller sensitivity 12.9.
                Run("click Enable Vsync", "click Enable Bloom", "click Color Blind Mode", "click Camera Smoothing", "click Invert Camera",
                    "click Controller Vibrations", "click Unlock Cursor", "click Field Of View", "key RightArrow", "click Master Volume", "key LeftArrow",
                    "click Music Volume", "key LeftArrow", "click Effects Volume", "key LeftArrow", "click Mouse Sensitivity", "key RightArrow",
                    "click Controller Sensitivity", "key RightArrow", "pick Resolution 1", "click Apply Resolution");

                Assert.Equal(0, QualitySettings.vSyncCount);
                Bloom bloom;
                ((PostProcessProfile)Wiring.Get(SettingsManager.Instance, "m_Effects")).TryGetSettings(out bloom);
                Assert.False(bloom.active);
                float master;
                Assert.True(GameAssets.MasterMix.audioMixer.GetFloat("MasterVolume", out master));
                // Lowering the master volume leaves a negative value on the mixer.
                Assert.True(master < 0f);
                Assert.Equal(51f, Camera.main.fieldOfView);
                // Picking resolution entry 1 and applying it gives a width of 1600.
                Assert.Equal(1600, Screen.width);

                Run("click BackButton", "frames 60");
                // The comparison is exact, so field order and number format (51.0, 0.9) both
                // count.
                Assert.Equal("{\"EnableVSync\":false,\"EnableBloom\":false,\"EnableCameraSmooth\":false,\"InvertCamera\":true,\"EnableVibrations\":false,"
                    + "\"ColorBlindMode\":true,\"UnlockCursor\":true,\"MouseSensitivity\":7.9,\"FOV\":51.0,\"MasterVolume\":0.9,\"MusicVolume\":0.9,"
                    + "\"EffectsVolume\":0.9,\"ControllerSensitivity\":12.9}", File.ReadAllText(DataFile("settings.json")));

                Restart();
                Assert.Contains("slider Slider: 51 (40..60)\ntext Label: Field Of View", Program.Show());
                Assert.Equal(0, QualitySettings.vSyncCount);
            } finally {
                // Puts the resolution back even when an assertion fails, so later tests don't
                // start at width 1600.
                Screen.SetResolution(1920, 1080, true);
            }
        }

        [Fact]
        public void Remapping_AKeyAndAPadButton_IsSavedAndLoadedAtTheNextStart() {
            OpenSettings();
            // Clicking the W binding waits for a key, and UpArrow becomes Move Forward. Clicking
            // the pad binding and then pressing and releasing pad button 3 makes that button Jump.
            Run("click W", "frames 5");
            Assert.Contains("Text: Press Any Key", Program.Show());
            Run("key UpArrow", "frames 10", "click Button 0", "frames 5", "pad button 3 1", "frames 5", "pad button 3 0", "frames 10");
            string rows = Program.Show();
            Assert.Contains("Label: Move Forward\nbutton KeyboardButton\ntext Text: Up Arrow", rows);
            Assert.Contains("Label: Jump\nbutton KeyboardButton\ntext Text: Space\nbutton ControllerButton\ntext Text: Button 3", rows);
            Run("click BackButton", "frames 60");
            // The pad mapping is saved in joystick.json as action 3, element type 1 and element
            // identifier 3.
            Assert.Contains("\"actionId\":3,\"elementType\":1,\"elementIdentifierId\":3", File.ReadAllText(DataFile("joystick.json")));

            Restart();
            rows = Program.Show();
            Assert.Contains("Label: Move Forward\nbutton KeyboardButton\ntext Text: Up Arrow", rows);
            Assert.Contains("Label: Jump\nbutton KeyboardButton\ntext Text: Space\nbutton ControllerButton\ntext Text: Button 3", rows);
        }
    }
}
