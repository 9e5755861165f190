/*
 * Hands out the OSX platform initializer as an untyped object by forwarding to the shared
 * Initializer instance.
 */
using Rewired.Interfaces;
using Rewired.Utils;
using Rewired.Utils.Platforms;
using Rewired.Data;


namespace Rewired.Utils.Platforms.OSX
{
    public static class Main
    {
        public static object GetPlatformInitializer()
        {
            return Rewired.InputManagers.Initializer.GetPlatformInitializer();
        }
    }
}
