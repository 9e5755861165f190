/*
 * Tests GamepadDeviceFilter from the assembly under the OSX extern alias. Each case sets the two
 * ignore-list environment variables, reloads the lists and asks whether a vendor and product pair
 * is ignored. Dispose clears both variables and reloads, so the lists don't carry over into later
 * tests.
 */
extern alias OSX;

using System;
using Xunit;

namespace Tests.OSX {

    /// <summary>
    /// The device filter's SDL-style ignore lists (the same source serves both plug-ins).
    /// </summary>
    public class DeviceFilterTests : IDisposable {

        private const string Ignore = "SDL_GAMECONTROLLER_IGNORE_DEVICES";
        private const string Except = "SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT";

        /// <summary>
        /// LoadIgnoreLists runs after the variables are set, so the following queries see the new
        /// lists.
        /// </summary>
        private static void Lists(string ignore, string except) {
            Environment.SetEnvironmentVariable(Ignore, ignore);
            Environment.SetEnvironmentVariable(Except, except);
            OSX::GamepadDeviceFilter.LoadIgnoreLists();
        }

        public void Dispose() {
            Lists(null, null);
        }

        [Fact]
        public void IgnoreList_SkipsTheListedDevicesOnly() {
            // Entries are comma-separated vendor/product hex pairs. The malformed "bad" entry does
            // not stop the other two from being ignored, and a different product from a listed
            // vendor is not ignored.
            Lists("0x045e/0x028e, 0x054c/0x05c4, bad", null);
            Assert.True(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x045e, 0x028e));
            Assert.True(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x054c, 0x05c4));
            Assert.False(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x045e, 0x028f));
        }

        [Fact]
        public void ExceptList_SkipsEveryDeviceNotListedButValves() {
            // The device named in both lists is not ignored, while an unlisted one is. Vendor
            // 0x28de passes even though no list names it.
            Lists("0x045e/0x028e", "0x045e/0x028e");
            Assert.False(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x045e, 0x028e));
            Assert.True(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x054c, 0x05c4));
            Assert.False(OSX::GamepadDeviceFilter.IsIgnoredDevice(0x28de, 0x1142));
        }
    }
}
