// Stand-in for the input library core (Rewired), which is not in the repository: the static entry
// point ReInput, its clock and settings, and the hardware maps it hands the platform plug-ins.
using System;
using Rewired.Data;
using Rewired.Data.Mapping;
using UnityEngine;

namespace Rewired {

    public static partial class ReInput {

        private static readonly TimeHelper _time = new TimeHelper();
        private static readonly ControllerHelper _controllers = new ControllerHelper();
        private static ConfigVars _configVars = new ConfigVars();
        private static int _nextJoystickId;

        /// <summary>
        /// Seconds since the start, by the engine's clock.
        /// </summary>
        public static double realTime {
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        public static TimeHelper time {
            get { return _time; }
        }

        public static ConfigVars configVars {
            get { return _configVars; }
            set { _configVars = value ?? new ConfigVars(); }
        }

        public static Platform currentPlatform {
            get { return (Platform)Utils.UnityTools.platform; }
        }

        /// <summary>
        /// Seconds since the start, by the engine's unscaled clock.
        /// </summary>
        public static double unscaledTime {
            get { return UnityEngine.Time.unscaledTime; }
        }

        /// <summary>
        /// The engine's frame number.
        /// </summary>
        public static uint absFrame {
            get { return (uint)UnityEngine.Time.frameCount; }
        }

        /// <summary>
        /// Whether input is read while the application is not focused.
        /// </summary>
        public static bool applicationRunInBackground { get; set; }

        public static event Action<bool> ApplicationFocusChangedEvent;

        private static bool _hasFocus = true;

        /// <summary>
        /// Input of every controller type is allowed while the application has focus.
        /// </summary>
        public static bool IsInputAllowed(ControllerType controllerType) {
            return _hasFocus;
        }

        internal static void SetApplicationFocus(bool hasFocus) {
            if(_hasFocus == hasFocus) return;
            _hasFocus = hasFocus;
            if(ApplicationFocusChangedEvent != null) ApplicationFocusChangedEvent(hasFocus);
        }

        /// <summary>
        /// The update loop being processed now; the InputManager sets it before it updates a loop.
        /// </summary>
        public static UpdateLoopType currentUpdateLoop { get; set; }

        public static ControllerHelper controllers {
            get { return _controllers; }
        }

        public static int GetNewJoystickId() {
            return _nextJoystickId++;
        }

        /// <summary>
        /// The hardware map for a controller. The stand-in has no maps of known controllers, so
        /// every controller gets the generic map built from its element counts.
        /// </summary>
        public static HardwareJoystickMap_InputManager GetHardwareJoystickMap_InputManager(BridgedControllerHWInfo info) {
            if(info == null) return null;
            return HardwareJoystickMap_InputManager.CreateUnknown(info);
        }

        public class TimeHelper {

            public float unscaledTime {
                get { return UnityEngine.Time.unscaledTime; }
            }
        }

    }

    public static class Logger {

        public static void Log(object message) {
            Console.Error.WriteLine("Rewired: " + message);
        }

        public static void LogWarning(object message) {
            Console.Error.WriteLine("Rewired warning: " + message);
        }

        public static void LogError(object message) {
            Console.Error.WriteLine("Rewired error: " + message);
        }
    }
}

namespace Rewired.Data {

    public interface IConfigVars_Internal {
    }

    public class ConfigVars : IConfigVars_Internal {

        public Config.UpdateLoopSetting updateLoop = Config.UpdateLoopSetting.Update;
        public bool useNativeMouse;
        public bool useNativeKeyboard;
        public bool useEnhancedDeviceSupport = true;
        public bool force4WayHatsOnUnknownControllers;

        public bool GetPlatformVar_useNativeMouse() { return useNativeMouse; }

        public bool GetPlatformVar_useNativeKeyboard() { return useNativeKeyboard; }

        public bool GetPlatformVar_useEnhancedDeviceSupport() { return useEnhancedDeviceSupport; }
    }
}

namespace Rewired.Internal {

    /// <summary>
    /// The text a developer tool writes to the screen.
    /// </summary>
    public class GUIText {
        public string text = string.Empty;
    }
}
