/*
 * Provides one lazily created, shared platform initializer that builds a joystick input manager
 * only when running on OSX and returns an identifier tool for any input source.
 */
using Rewired.Interfaces;
using Rewired.Data;

using Rewired.Platforms; 
using Rewired.Utils; 

namespace Rewired.InputManagers
{
    class Initializer : PlatformInitializer 
    {
        private static PlatformInitializer _instance;

        public static PlatformInitializer GetPlatformInitializer()
        {
            if(_instance == null) _instance = new Initializer();
            return _instance;
        }
        
        public override object Initialize(Rewired.Data.IConfigVars_Internal configVars)
        {
            if(UnityTools.platform == Rewired.Platforms.Platform.OSX)
            {
                // The config vars are cast to ConfigVars, so any other implementation passed in
                // throws an invalid cast exception here.
                return new global::JoystickInputManager(
                    (ConfigVars)configVars, 
                    ReInput.GetHardwareJoystickMap_InputManager, 
                    ReInput.GetNewJoystickId
                );
            }

            // On any platform other than OSX the caller gets no input manager.
            return null;
        } 
        
        public override IElementIdentifierTool CreateTool(string inputSourceString)
        {
            // The input source string is ignored, and each call constructs a new tool.
            return new global::OsxJoystickIdentifierTool();
        }
    }
}
