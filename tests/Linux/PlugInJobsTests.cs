/*
 * Runs the Linux plug-in as the program does, in the test host. The constructor resets the
 * simulated joystick and sets the platform to Linux. Start adds an InputManager and runs one
 * frame, and the tests then drive LinuxJoystickStandIn and read values back through ReInput and
 * Rewired.Joystick. Most inputs take one Program.RunFrames call before they reach the core.
 * Dispose quits the engine loop, so no state carries over into the next test.
 */
using System;
using Host;
using Rewired;
using UnityEngine;
using Xunit;
using static Tests.PlugInRuns;

namespace Tests.Linux {

    /// <summary>
    /// The Linux plug-in's jobs, run as the program runs them: the core's InputManager on a
    /// GameObject, the engine's frame loop, and the simulated joystick.
    /// </summary>
    public class PlugInJobsTests : IDisposable {

        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test.
        /// </summary>
        public PlugInJobsTests() {
            Tests.Game.GameTestBase.ResetJoystick();
            // Must be set before Start, because initialisation returns null on other platforms, as
            // the bootstrap test shows.
            Application.platform = RuntimePlatform.LinuxPlayer;
        }

        public void Dispose() {
            EngineLoop.Quit();
        }

        /// <summary>
        /// Creating the component and running one frame lets the plug-in start up and enumerate the
        /// joystick before any assertion.
        /// </summary>
        private static void Start() {
            new GameObject("Rewired Input Manager").AddComponent<InputManager>();
            Program.RunFrames(1, false);
        }


        [Fact]
        public void Bootstrap_MakesTheInputManagerOnLinuxOnly() {
            // Initialize gives a PlatformInputManager with the Linux input source while the
            // platform is LinuxPlayer. With OSXPlayer the same initializer returns null.
            var initializer = (PlatformInitializer)Rewired.Utils.Platforms.Linux.Main.GetPlatformInitializer();
            var manager = initializer.Initialize(new Rewired.Data.ConfigVars()) as PlatformInputManager;
            Assert.NotNull(manager);
            Assert.Equal(InputSource.Linux, manager.inputSourceType);
            manager.OnDestroy();

            Application.platform = RuntimePlatform.OSXPlayer;
            Assert.Null(initializer.Initialize(new Rewired.Data.ConfigVars()));
        }

        [Fact]
        public void Start_EnumeratesTheConnectedJoystickAndItsElements() {
            Start();
            Assert.Equal(1, ReInput.controllers.joystickCount);
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            Assert.Equal("Simulated Joystick", joystick.name);
            Assert.Equal(6, joystick.axisCount);
            // 12 buttons, then the hat's eight directions after the first 128.
            Assert.Equal(128 + 8, joystick.buttonCount);
        }

        [Fact]
        public void Start_SetsUpAJoystickWithBothAnAbsoluteAndARelativeXAxis() {
            // Relative(1) adds a relative axis, making seven axes. It is listed last, at index 6,
            // after the six absolute ones.
            LinuxJoystickStandIn.Relative(1);
            Start();
            Assert.Equal(1, ReInput.controllers.joystickCount);
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            Assert.Equal(7, joystick.axisCount);

            LinuxJoystickStandIn.Axis(0, 1f);
            LinuxJoystickStandIn.Move(0, 5);
            Program.RunFrames(1, false);
            // The absolute axis reads 1. The relative axis reads the moved amount, 5, which lies
            // outside -1..1.
            Assert.Equal(1f, joystick.GetAxis(0));
            Assert.Equal(5f, joystick.GetAxis(6));
        }

        [Fact]
        public void Input_AxesButtonsAndHatReachTheCoreEachFrame() {
            Start();
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            LinuxJoystickStandIn.Axis(0, 1f);
            LinuxJoystickStandIn.Axis(1, -0.5f);
            LinuxJoystickStandIn.Button(3, true);
            Program.RunFrames(1, false);
            Assert.Equal(1f, joystick.GetAxis(0));
            // The half-deflection is compared to three decimal places, since it passes through a
            // raw integer value.
            Assert.Equal(-0.5f, joystick.GetAxis(1), 3);
            Assert.True(joystick.GetButton(3));
            Assert.False(joystick.GetButton(2));

            // A hat ignores its first second.
            Program.RunFrames(61, false);
            // Releasing button 3 in the same frame as the hat move checks that releases also reach
            // the core.
            LinuxJoystickStandIn.Hat(2);
            LinuxJoystickStandIn.Button(3, false);
            Program.RunFrames(1, false);
            Assert.Equal(2, joystick.GetHatDirection(0));
            Assert.False(joystick.GetButton(3));
        }

        [Fact]
        public void HotPlug_RaisesDisconnectAndConnectAndKeepsTheId() {
            Start();
            // The helper runs the unplug and plug actions and checks the disconnect and connect
            // events and the kept id.
            PlugInRuns.AssertHotPlugKeepsTheId(LinuxJoystickStandIn.Unplug, LinuxJoystickStandIn.Plug);
        }

        [Fact]
        public void Vibration_UploadsAndPlaysTheRumbleEffect() {
            Start();
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            Assert.True(joystick.supportsVibration);
            Assert.Equal(2, joystick.vibrationMotorCount);
            int strong, weak;

            joystick.SetVibration(0, 0.5f);
            joystick.SetVibration(1, 1f);
            Program.RunFrames(1, false);
            LinuxJoystickStandIn.Rumble(out strong, out weak);
            Assert.Equal(32767, strong);
            Assert.Equal(65535, weak);

            joystick.StopVibration();
            Program.RunFrames(1, false);
            LinuxJoystickStandIn.Rumble(out strong, out weak);
            // A sum of zero means both motors stopped.
            Assert.Equal(0, strong + weak);
        }

        [Fact]
        public void ElementIdentifier_ListsTheDeviceAndItsRawValues() {
            Start();
            // The tool needs one frame to find the device before input is fed. Axis 0 at 1 is
            // listed with its raw value 32767, and the pressed button is listed by its index, 4.
            var tool = new GameObject("Element Identifier").AddComponent<Rewired.Dev.ElementIdentifier>();
            Program.RunFrames(1, false);
            LinuxJoystickStandIn.Axis(0, 1f);
            LinuxJoystickStandIn.Button(4, true);
            Program.RunFrames(1, false);
            Assert.Contains("1 connected devices:\nSimulated Joystick", tool.text.text);
            Assert.Contains("Axis 0 = 1.000 (32767)", tool.text.text);
            Assert.Contains("Buttons  = 4", tool.text.text);
        }
    }
}
