/*
 * On Linux, builds a native joystick input manager from the config vars, handing it the
 * hardware-map and joystick-id callbacks and the native mouse, keyboard and enhanced-device flags
 * read from those vars. On other platforms, or if construction throws, it returns null so Unity
 * input is used instead. The initializer itself is a lazily created singleton.
 */
namespace Rewired.InputManagers {
    internal class Initializer : PlatformInitializer {
     
        private static PlatformInitializer instance;
        
        public static PlatformInitializer GetPlatformInitializer() {
            // Created on the first call, then reused by later calls.
            if(instance == null) instance = new Initializer();
            return instance;
        }

        public override object Initialize(Rewired.Data.IConfigVars_Internal configVars) {
            if(Rewired.Utils.UnityTools.platform == Rewired.Platforms.Platform.Linux) {
                try {
                    // A failed ConfigVars cast also throws inside this try and is caught.
                    return new global::JoystickInputManager(
                        (Rewired.Data.ConfigVars)configVars,
                        ReInput.GetHardwareJoystickMap_InputManager,
                        ReInput.GetNewJoystickId, 
                        true, 
                        ((Rewired.Data.ConfigVars)configVars).GetPlatformVar_useNativeMouse(), 
                        ((Rewired.Data.ConfigVars)configVars).GetPlatformVar_useNativeKeyboard(), 
                        ((Rewired.Data.ConfigVars)configVars).GetPlatformVar_useEnhancedDeviceSupport()
                    );
                } catch {
                    Logger.LogWarning("Unable to initialize Linux native input source. Falling back to Unity input.");
                }
            }
            return null;
        }

        /// <summary>
        /// inputSourceString is ignored; each call returns a new Linux identifier.
        /// </summary>
        public override Rewired.Interfaces.IElementIdentifierTool CreateTool(string inputSourceString) {
            return new Rewired.Dev.Tools.LinuxJoystickElementIdentifier_Internal();
        }
    }
}
