/*
 * Shows a live text readout of one Linux joystick at a time in a GUIText. Initialize creates a
 * JoystickMonitor and marks the list stale. Each Update processes pending hot-plug events,
 * refetches the joystick list when it is stale, and moves the selection on + or - keys. It then
 * updates every device, writes the selected device's identity and element values into the text,
 * and finishes every device's update. The DevicesChanged handler, RequestRefresh and
 * ScheduleRefresh only set the stale flag, so the list changes only inside Update, and OnDestroy
 * disposes the monitor.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired.Interfaces;
using GUIText = Rewired.Internal.GUIText;

namespace Rewired.Dev.Tools {

    /// <summary>
    /// Linux joystick element identifier: lists the joysticks udev reports and shows the raw
    /// values of one, through the plug-in's own monitor and device controllers.
    /// </summary>
    internal sealed class LinuxJoystickElementIdentifier_Internal : IElementIdentifierTool {

        private GUIText keyPressText;
        private JoystickMonitor joystickSource;
        private string displayString;

        private int currentDeviceId;
        private bool restartSource;
        private List<global::Joystick> joysticks;

        public void Initialize(GUIText guiText) {
            keyPressText = guiText;

            joystickSource = new JoystickMonitor();
            joystickSource.DevicesChanged += ScheduleRefresh;
            // Starting true makes the first Update fetch the list.
            restartSource = true;
        }

        public void Start() {

        }

        public void Update() {

            displayString = "Linux Joystick Element Identifier\n\n";
            // The text is set before any early return, so with no devices the header alone shows
            // instead of the previous frame's readout.
            keyPressText.text = displayString;

            // Hot-plug events are applied here, on the main thread; a change rebuilds the list on
            // the same Update and selection goes back to the first device.
            joystickSource.ProcessPendingEvents();
            if(restartSource) {
                joysticks = joystickSource.GetJoysticks();
                restartSource = false;

                currentDeviceId = 0;
            }

            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Equals) ||
                ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Plus) ||
                ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadPlus)) {
                currentDeviceId += 1; // cycle to next device
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadMinus) ||
                ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Minus)) {
                currentDeviceId -= 1; // cycle to previous device
            }

            int deviceCount = joysticks != null ? joysticks.Count : 0;

            if(deviceCount == 0) return; // no devices are connected

            // Wraps the selection. With 3 devices, + from index 2 gives 3 and returns to 0, and -
            // from index 0 gives -1 and moves to 2.
            if (currentDeviceId >= deviceCount) currentDeviceId = 0;
            if (currentDeviceId < 0) currentDeviceId = deviceCount - 1;

            displayString += deviceCount + " connected devices:\n";
            for (int i = 0; i < deviceCount; i++) {
                // Every entry is cast to HidDeviceController, so the list must hold only that
                // class; any other Joystick would throw InvalidCastException.
                displayString += ((HidDeviceController)joysticks[i]).ProductName + "\n";
            }
            displayString += "\n";

            UpdateLoopType updateLoop = ReInput.currentUpdateLoop;
            // All devices are updated, not just the selected one, and each gets UpdateFinished
            // after the reads below. This keeps the same Update and UpdateFinished pairing for
            // every device each frame.
            for (int i = 0; i < deviceCount; i++) {
                ((HidJoystickDevice)joysticks[i]).Update(updateLoop);
            }

            var joy = (HidDeviceController)joysticks[currentDeviceId];

            displayString += "Current Linux device " + currentDeviceId + ": " + joy.ProductName + "\n";
            displayString += "(Press + or - to change monitored device id.)\n\n";

            DrawLine("Product Name", joy.ProductName);
            DrawLine("Description", joy.Description);
            DrawLine("Vendor Id", joy.VendorId.ToString("x4"));
            DrawLine("Product Id", joy.ProductId.ToString("x4"));
            DrawLine("Axis Count", joy.AxisCount);
            DrawLine("Button Count", joy.ButtonCount);
            DrawLine("Hat Count", joy.HatCount);
            DrawLine("Vibration Motors", joy.RumbleMotorCount);
            displayString += "\n";

            // Each axis shows its value in -1..1 and the raw value the device sent.
            for (int i = 0; i < joy.AxisCount; i++) {
                DrawLine("Axis " + i, joy.GetAxisValue(i).ToString("f3") + " (" + joy.GetAxisRawValue(i) + ")");
            }

            for (int i = 0; i < joy.HatCount; i++) {
                DrawLine("Hat " + i, joy.GetHatValue(i));
            }

            // Lists pressed button indices joined by commas, for example "0, 3" when buttons 0 and
            // 3 are down. With none pressed, the line shows an empty value.
            string buttonString = "";
            for (int i = 0; i < joy.ButtonCount; i++) {
                if (!joy.IsButtonPressed(i)) continue;
                if (buttonString != "") {
                    buttonString += ", ";
                }
                buttonString += i;
            }
            DrawLine("Buttons ", buttonString);

            for (int i = 0; i < deviceCount; i++) {
                ((HidJoystickDevice)joysticks[i]).UpdateFinished();
            }

            keyPressText.text = displayString;
        }

        void DrawLine(string label, object value) {
            // A null value prints as NULL; numbers are boxed and printed with ToString.
            if(value == null) value = "NULL";
            displayString += label + " = " + value.ToString() + "\n";
        }

        /// <summary>
        /// Releases the devices and the udev context; a second call does nothing.
        /// </summary>
        public void OnDestroy() {
            if(joystickSource != null) {
                joystickSource.Dispose();
                joystickSource = null;
            }
        }

        public void RequestRefresh() {
            restartSource = true;
        }

        public void ScheduleRefresh() {
            restartSource = true;
        }
    }
}
