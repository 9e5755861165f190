extern alias OSX;

using System;
using System.Reflection;
using Host;
using Rewired;
using UnityEngine;
using Xunit;
using static Tests.PlugInRuns;

namespace Tests.OSX {

    /// <summary>
    /// The macOS plug-in's jobs, run as the program runs them with --platform osx: the core's
    /// InputManager on a GameObject, the engine's frame loop, and the simulated HID gamepad.
    /// </summary>
    public class PlugInJobsTests : IDisposable {

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup and Dispose run around every
        /// test.
        /// </summary>
        public PlugInJobsTests() {
            // Unplug comes before Plug so that each test starts from a default pad plugged in
            // fresh, whatever an earlier test left plugged.
            OsxGamepadStandIn.Install();
            OsxGamepadStandIn.Unplug();
            OsxGamepadStandIn.Plug();
            // Initialize only makes a manager while this reads as the macOS player, so it must be
            // set before any test calls Start or the initializer.
            Application.platform = RuntimePlatform.OSXPlayer;
        }

        public void Dispose() {
            // The platform is static, so tests that run after this one would otherwise still see
            // the macOS player.
            Application.platform = RuntimePlatform.LinuxPlayer;
            EngineLoop.Quit();
        }

        /// <summary>
        /// Starts the core and returns the controller it was handed on the first frame.
        /// </summary>
        private static BridgedController Start() {
            // Adding the component starts the core, and starting the core fills ReInput's private
            // platform manager that the next line reads.
            new GameObject("Rewired Input Manager").AddComponent<InputManager>();
            BridgedController connected = null;
            // The handler must be attached before the frame runs, because the connect event for
            // the pad is raised during that first frame.
            var manager = (PlatformInputManager)typeof(ReInput).GetField("_platformInputManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            manager.DeviceConnectedEvent += controller => connected = controller;
            Program.RunFrames(1, false);
            // This stays null if no device connected during the frame.
            return connected;
        }


        [Fact]
        public void Bootstrap_MakesTheInputManagerOnMacOSOnly() {
            // The test calls the plug-in's entry point directly, so the manager it makes is
            // separate from the one the core would make in Start.
            var initializer = (PlatformInitializer)OSX::Rewired.Utils.Platforms.OSX.Main.GetPlatformInitializer();
            var manager = initializer.Initialize(new Rewired.Data.ConfigVars()) as PlatformInputManager;
            Assert.NotNull(manager);
            Assert.Equal(InputSource.OSX, manager.inputSourceType);
            // The test made this manager itself, so it destroys it before checking the Linux case.
            manager.OnDestroy();

            Application.platform = RuntimePlatform.LinuxPlayer;
            Assert.Null(initializer.Initialize(new Rewired.Data.ConfigVars()));
        }

        [Fact]
        public void Start_EnumeratesTheGamepadWithItsElementsAndIdentity() {
            BridgedController controller = Start();
            Assert.Equal(1, ReInput.controllers.joystickCount);
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            Assert.Equal("Simulated Gamepad", joystick.name);
            Assert.Equal(InputSource.OSX, controller.inputManagerSource);
            // The pad reports 4 axes, 12 buttons and 1 hat.
            Assert.Equal(new[] { 4, 12, 1 }, new[] { controller.hardwareAxisCount, controller.hardwareButtonCount, controller.hardwareHatCount });
            Assert.Equal("osxosxsimulatedgamepad46171", controller.hardwareIdentifier);
            // The expected GUID comes from the core's own SHA-1 helper over the joined identity
            // string. Changing which device fields the plug-in joins, or their order, makes this
            // check fail.
            Assert.Equal(Rewired.Utils.MiscTools.CreateGuidHashSHA1("Stand-inSimulated Gamepad46171SIM-0001256USB0"), controller.sourceJoystick.instanceGuid);
            // 12 buttons, then the hat's eight directions after the first 128.
            Assert.Equal(4, joystick.axisCount);
            // Worked through: 128 + 8 = 136. The pad has 12 hardware buttons, and the hat's
            // directions sit at index 128 and up.
            Assert.Equal(128 + 8, joystick.buttonCount);
        }

        [Fact]
        public void Input_AxesButtonsAndHatReachTheCoreEachFrame() {
            Start();
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            OsxGamepadStandIn.Axis(0, 1f);
            OsxGamepadStandIn.Axis(1, -1f);
            OsxGamepadStandIn.Axis(2, 0.5f);
            OsxGamepadStandIn.Button(3, true);
            OsxGamepadStandIn.Hat(2);
            Program.RunFrames(1, false);
            Assert.Equal(1f, joystick.GetAxis(0));
            Assert.Equal(-1f, joystick.GetAxis(1));
            // Half deflection is compared to two decimal places. The full deflections at 0 and 1
            // are compared exactly.
            Assert.Equal(0.5f, joystick.GetAxis(2), 2);
            Assert.True(joystick.GetButton(3));
            // Button 2 was left unpressed, which shows the press on 3 did not reach its neighbour.
            Assert.False(joystick.GetButton(2));
            Assert.Equal(2, joystick.GetHatDirection(0));

            OsxGamepadStandIn.Button(3, false);
            // The hat is set to -1 here and expected back as -1, its value with no direction held.
            OsxGamepadStandIn.Hat(-1);
            Program.RunFrames(1, false);
            Assert.False(joystick.GetButton(3));
            Assert.Equal(-1, joystick.GetHatDirection(0));
        }

        [Fact]
        public void HotPlug_RaisesDisconnectAndConnectAndKeepsTheId() {
            Start();
            PlugInRuns.AssertHotPlugKeepsTheId(OsxGamepadStandIn.Unplug, () => OsxGamepadStandIn.Plug());
        }

        [Fact]
        public void CustomDriver_ReadsTheRawReportsOfADeviceItKnows() {
            // The default pad is swapped for the driver's product id before Start, so the core's
            // first enumeration already finds the device the driver knows.
            OsxGamepadStandIn.Unplug();
            OsxGamepadStandIn.Plug(OsxGamepadStandIn.DriverProductId);
            BridgedController controller = Start();
            // The source is HID here, not OSX as for the generic pad. That shows the custom
            // driver, not the generic path, read this device.
            Assert.Equal(InputSource.HID, controller.inputManagerSource);
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];

            OsxGamepadStandIn.Axis(0, -1f);
            OsxGamepadStandIn.Axis(1, 1f);
            OsxGamepadStandIn.Hat(6);
            OsxGamepadStandIn.Button(0, true);
            // Button 11 is the last of the twelve, so this checks the top of the button range.
            OsxGamepadStandIn.Button(11, true);
            Program.RunFrames(1, false);
            Assert.Equal(-1f, joystick.GetAxis(0));
            Assert.Equal(1f, joystick.GetAxis(1));
            Assert.True(joystick.GetButton(0));
            Assert.True(joystick.GetButton(11));
            Assert.False(joystick.GetButton(1));
            Assert.Equal(6, joystick.GetHatDirection(0));
        }

        [Fact]
        public void Vibration_InitialisesThenSendsAndResendsTheMotorLevels() {
            Start();
            Rewired.Joystick joystick = ReInput.controllers.Joysticks[0];
            Assert.True(joystick.supportsVibration);
            Assert.Equal(2, joystick.vibrationMotorCount);
            // Rumble returns a count that grows with each report the pad receives. It also gives
            // the last left and right levels and the number of initialisations. start is that
            // count before any level is set.
            int left = 0, right = 0, inits, start = OsxGamepadStandIn.Rumble(out left, out right, out inits);
            Assert.True(inits > 0);

            joystick.SetVibration(0, 0.5f);
            joystick.SetVibration(1, 1f);
            // 0.5 is expected as 127 and 1 as 255: 0.5 × 255 = 127.5, with the fraction dropped.
            // RunUntil waits because the report may take more than one frame to go out.
            Assert.True(RunUntil(() => OsxGamepadStandIn.Rumble(out left, out right, out inits) > start && left == 127 && right == 255));

            // Levels still playing are sent again every 1.5 seconds.
            int sent = OsxGamepadStandIn.Rumble(out left, out right, out inits);
            // The 100 frames move time forward so the resend interval can pass. RunUntil then
            // waits for a count above the one taken just before.
            Program.RunFrames(100, false);
            Assert.True(RunUntil(() => OsxGamepadStandIn.Rumble(out left, out right, out inits) > sent));

            joystick.StopVibration();
            // After StopVibration, a report with both levels at zero must arrive.
            Assert.True(RunUntil(() => OsxGamepadStandIn.Rumble(out left, out right, out inits) > 0 && left + right == 0));
        }

        [Fact]
        public void SleepHelper_KeepsTheSystemAwakeWhileInputArrives() {
            Start();
            int calls = OsxGamepadStandIn.SleepCalls;
            // On this system the helper raises the user-activity timer, at most every 30 seconds of
            // its clock, so the first raise comes once that clock has run 30 seconds.
            float value = 1f;
            // Each step flips axis 0 between 1 and -1, so every step is a real change of input.
            // The limit of 40 is set above the 30 the helper waits.
            Assert.True(RunUntil(() => {
                OsxGamepadStandIn.Axis(0, value = -value);
                return OsxGamepadStandIn.SleepCalls > calls;
            }, 40));
        }

        [Fact]
        public void ElementIdentifier_ListsTheDeviceAndItsElementValues() {
            Start();
            // The tool is added after the pad is connected, and one frame runs before any input so
            // the tool has started.
            var tool = new GameObject("Element Identifier").AddComponent<Rewired.Dev.ElementIdentifier>();
            Program.RunFrames(1, false);
            OsxGamepadStandIn.Axis(0, 1f);
            OsxGamepadStandIn.Button(4, true);
            OsxGamepadStandIn.Hat(4);
            Program.RunFrames(1, false);
            Assert.Contains("1 connected devices:\nSimulated Gamepad", tool.text.text);
            // The checks match substrings, so other lines of the listing may change without
            // failing. The raw numbers for a full axis and for hat direction 4 are fixed here.
            Assert.Contains("Stick 0 Axis X: = 65536", tool.text.text);
            Assert.Contains("Stick 0 Hat 0 = 18000", tool.text.text);
            Assert.Contains("Buttons  = 4", tool.text.text);
        }
    }
}
