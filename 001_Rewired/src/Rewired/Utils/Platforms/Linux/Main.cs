/*
 * Exposes the Linux input initializer singleton, typed as object.
 */
namespace Rewired.Utils.Platforms.Linux {
    public static class Main {
        public static object GetPlatformInitializer() {
            return Rewired.InputManagers.Initializer.GetPlatformInitializer();
        }
    }
}
