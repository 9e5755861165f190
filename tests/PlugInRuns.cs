using System;
using System.Diagnostics;
using System.Threading;
using Host;
using Rewired;
using Xunit;

namespace Tests {

    /// <summary>
    /// What the two plug-ins' job tests share: frames run until the plug-in has answered, and the
    /// hot-plug job.
    /// </summary>
    internal static class PlugInRuns {

        public static bool RunUntil(Func<bool> condition, double seconds = 3) {
            var clock = Stopwatch.StartNew();
            while(!condition()) {
                if(clock.Elapsed.TotalSeconds > seconds) return false;
                Program.RunFrames(1, false);
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Unplugging the first joystick raises its disconnect; plugging it in again raises the
        /// connect under the same id.
        /// </summary>
        public static void AssertHotPlugKeepsTheId(Action unplug, Action plug) {
            int id = ReInput.controllers.Joysticks[0].id;
            int disconnected = -1, connected = -1;
            Action<ControllerStatusChangedEventArgs> onDisconnected = args => disconnected = args.controllerId;
            Action<ControllerStatusChangedEventArgs> onConnected = args => connected = args.controllerId;
            ReInput.ControllerDisconnectedEvent += onDisconnected;
            ReInput.ControllerConnectedEvent += onConnected;
            try {
                unplug();
                Assert.True(RunUntil(() => disconnected >= 0));
                Assert.Equal(id, disconnected);
                Assert.Equal(0, ReInput.controllers.joystickCount);

                plug();
                Assert.True(RunUntil(() => connected >= 0));
                Assert.Equal(id, connected);
                Assert.Equal(1, ReInput.controllers.joystickCount);
            } finally {
                ReInput.ControllerDisconnectedEvent -= onDisconnected;
                ReInput.ControllerConnectedEvent -= onConnected;
            }
        }
    }
}
