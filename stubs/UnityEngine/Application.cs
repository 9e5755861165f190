// Stand-in for the engine's UnityEngine.Application and RuntimePlatform (the engine is not in the
// repository). The host sets the platform; by default it is the one the process runs on.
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

        /// <summary>
        /// Settable by the host (DESIGN.md: the host starts the macOS plug-in with --platform osx).
        /// </summary>
        public static RuntimePlatform platform {
            get { return _platform; }
            set { _platform = value; }
        }
    }
}
