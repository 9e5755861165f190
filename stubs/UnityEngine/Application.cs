// Stand-in for the engine's application and display settings (UnityEngine.Application, Screen,
// Cursor, QualitySettings, RenderSettings, RuntimePlatform); the engine is not in the repository.
// The host sets the platform and the folder that holds the data path (QUIBLESPHERE_DATA, or a
// folder under the system's temporary folder).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine {

    public enum RuntimePlatform {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application {

        private static RuntimePlatform _platform =
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimePlatform.LinuxPlayer;

        private static string _root;

        /// <summary>
        /// Settable by the host (DESIGN.md: the host starts the macOS plug-in with --platform osx).
        /// </summary>
        public static RuntimePlatform platform {
            get { return _platform; }
            set { _platform = value; }
        }

        /// <summary>
        /// The folder under which the data paths lie; set by the host.
        /// </summary>
        public static string rootFolder {
            get {
                if(_root == null) {
                    string env = Environment.GetEnvironmentVariable("QUIBLESPHERE_DATA");
                    rootFolder = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "EvtenixQuibleSphere");
                }
                return _root;
            }
            set {
                _root = Path.GetFullPath(value);
                Directory.CreateDirectory(Path.Combine(_root, "persistent"));
                Directory.CreateDirectory(Path.Combine(_root, "Data"));
            }
        }

        public static string persistentDataPath { get { return Path.Combine(rootFolder, "persistent"); } }

        public static string dataPath { get { return Path.Combine(rootFolder, "Data"); } }

        public static string version { get { return "1.0"; } }

        public static bool isPlaying { get { return true; } }

        public static bool isFocused { get; internal set; } = true;

        /// <summary>
        /// True once the game asked to quit; the host ends its loop. A new start after the
        /// engine quits begins without it.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit() { quitRequested = true; }
    }

    public static class Screen {
        private static int s_Width = 1920, s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions {
            get {
                return new[] {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen) {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;
    }
}
