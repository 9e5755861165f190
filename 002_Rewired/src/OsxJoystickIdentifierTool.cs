/*
 * Shows a live text readout of HID joysticks on OS X, one selected device at a time, through a
 * Rewired GUIText. The HID manager created in Initialize reports device connects and removals,
 * which only set a refresh flag; the next Update rebuilds the joystick list from the manager.
 * Element-change callbacks write raw values into each device's JoystickEntry, whose StickData and
 * AxisData hold per-stick axes, hats and buttons. Update then polls and clears every device, and
 * formats either the stick-based view or the custom-driver view of the selected device. OnDestroy
 * disposes the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rewired.Interfaces;
using Rewired.HID;
using Rewired.Utils;
using GUIText = Rewired.Internal.GUIText;

/// <summary>
/// Uses HID code on OS X as an example of per-joystick element identification.
/// </summary>
internal sealed partial class OsxJoystickIdentifierTool : IElementIdentifierTool {

    /// <summary>
    /// Rebuilt from scratch on each Update and written to keyPressText at the start and end of that
    /// Update. joystickSource is created in Initialize and disposed in OnDestroy.
    /// </summary>
    private GUIText keyPressText;
    private HidJoystickManager joystickSource;
    private string displayString;

    /// <summary>
    /// Index into joysticks of the monitored device, wrapped in Update so it stays in range and
    /// reset to 0 after each refresh.
    /// </summary>
    private int currentDeviceId;
    /// <summary>
    /// Set by the connect and remove callbacks and consumed on the next Update, so the list is
    /// rebuilt on the frame loop rather than inside the callback.
    /// </summary>
    private bool restartSource;
    /// <summary>
    /// Stays null until the first refresh. Update treats null as zero devices and shows only the
    /// header.
    /// </summary>
    private List<JoystickEntry> joysticks;

    /// <summary>
    /// Must run before Update, which writes to keyPressText and passes the four handlers below to
    /// the manager.
    /// </summary>
    public void Initialize(GUIText guiText) {
        keyPressText = guiText;

        joystickSource = new HidJoystickManager(true, true, JoystickSource_ElementChanged, JoystickSource_DeviceConnected, JoystickSource_DeviceRemoved);
    }

    public void Start() {

    }

    public void Update() {

        displayString = "OSX Joystick Element Identifier\n\n";
        // Writes the header on its own first, so that if the method returns early with no devices,
        // the screen still shows just this text.
        keyPressText.text = displayString;

        if(restartSource) {

            // Restart the joystick source
            RestartJoystickSource();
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

        // With no refresh yet, joysticks is null and the count is 0.
        int deviceCount = joysticks != null ? joysticks.Count : 0;

        if(deviceCount == 0) return; // no devices are connected

        // The index wraps both ways, for example with 3 devices: pressing + at index 2 gives 3,
        // which becomes 0, and pressing - at index 0 gives -1, which becomes 2.
        if (currentDeviceId >= deviceCount) currentDeviceId = 0;
        if (currentDeviceId < 0) currentDeviceId = deviceCount - 1;

        displayString += deviceCount + " connected devices:\n";
        for (int i = 0; i < deviceCount; i++) {
            displayString += joysticks[i].Joystick.ProductName + "\n";
        }
        displayString += "\n";

        // Every joystick is updated and then reset, not just the selected one. Each device gets
        // one Update per frame, followed by ClearWasTrueThisFrame.
        UpdateLoopType updateLoop = ReInput.currentUpdateLoop;
        for (int i = 0; i < joysticks.Count; i++) {
            joysticks[i].UpdateJoystick(updateLoop);
        }
        for (int i = 0; i < joysticks.Count; i++) {
            joysticks[i].ResetState();
        }

        var joy = joysticks[currentDeviceId];

        // A DeviceCategory of On selects the custom-driver readout below, and Off selects the
        // stick-based readout using XboxHidJoystick collections.
        bool usingCustomDriver = joy.Joystick.DeviceCategory == SimpleToggle.On;

        // Show HID joystick info

        displayString += "Current OSX device " + currentDeviceId + ": " + joy.Joystick.ProductName + "\n";
        displayString += "(Press + or - to change monitored device id.)\n\n";

        DrawLine("Product Name", joy.Joystick.ProductName);

        if (joy.Joystick.ConnectionType == DeviceConnectionType.Bluetooth) {
            DrawLine("Connection Type", "Bluetooth");
        }

        if(usingCustomDriver) {
            DrawLine("Using Custom Driver", "TRUE");
        }

        DrawLine("Manufacturer", joy.Joystick.ManufacturerName);
        DrawLine("Vendor Id", joy.Joystick.VendorId);
        DrawLine("Product Id", joy.Joystick.ProductId);
        DrawLine("Serial Number", joy.Joystick.SerialNumber);
        displayString += "\n";
        if (joy.Joystick.DeviceCategory == SimpleToggle.Off) {
            DrawLine("Stick Count", (joy.Joystick as XboxHidJoystick).CollectionCount);
            DrawLine("Axis Count", joy.Joystick.AxisCount);
            DrawLine("Button Count", joy.Joystick.ButtonCount);
            DrawLine("Hat Count", joy.Joystick.HatCount);
            displayString += "\n";
        } else {
            DrawLine("Axis Count", joy.Joystick.AxisCount);
            DrawLine("Button Count", joy.Joystick.ButtonCount);
            DrawLine("Hat Count", joy.Joystick.HatCount);
            displayString += "\n";
        }

        if(joy.Joystick.DeviceCategory == SimpleToggle.Off) {

            // Monitored Sticks
            int stickCount = (joy.Joystick as XboxHidJoystick).CollectionCount;
            // Values come from the StickData arrays filled by JoystickSource_ElementChanged, not
            // from polling the joystick directly.
            for (int i = 0; i < stickCount; i++) {
                var stick = joy.Sticks[i];
                string stickLabel = "Stick " + i;
                string s = stickLabel + " Axis ";

                DrawLine(s + "X:", stick.XValue);
                DrawLine(s + "Y:", stick.YValue);

                // Other monitored axes
                for (int j = 0; j < stick.OtherCount; j++) {
                    DrawLine(s + "Other " + j, stick.OtherValues[j]);
                }

                // Monitored Hats
                s = stickLabel + " Hat ";
                for (int j = 0; j < stick.HatCount; j++) {
                    DrawLine(s + j, stick.HatValues[j]);
                }
            }

            // Monitored Buttons
            string buttonString = "";
            // Builds a comma list of active buttons, for example "0, 3: 0.50" when non-sensitive
            // button 0 is pressed and pressure-sensitive button 3 holds half pressure. Released
            // buttons and zero pressure are skipped.
            for (int i = 0; i < joy.ButtonCount; i++) {
                var button = joy.Axes[i];
                if (button.IsPressureSensitive) {
                    float value = button.NormalizedValue;
                    if (value == 0f) continue;
                    if (buttonString != "") {
                        buttonString += ", ";
                    }
                    buttonString += i + ": " + value.ToString("f2");
                } else {
                    if (!button.IsPressed) continue;
                    if (buttonString != "") {
                        buttonString += ", ";
                    }
                    buttonString += i;
                }
            }
            DrawLine("Buttons ", buttonString);
        }
        else if(usingCustomDriver) {
            var customJoystick = joy.Joystick as CustomHidJoystick;

            for (int i = 0; i < customJoystick.AxisCount; i++) {
                float axisVal = customJoystick.GetAxisById(i);
                string s = i.ToString();
                // If GetAxisRawById throws, the line still shows the already-read normalized
                // value, marked as failed.
                try {
                    DrawLine(s, axisVal.ToString() + " (" + customJoystick.GetAxisRawById(i) + ")");
                } catch {
                    DrawLine(s, "FAILED! Axis value = " + axisVal);
                }
            }

            for(int i = 0; i < customJoystick.HatCount; i++) {
                int angle = customJoystick.GetHatById(i);
                DrawLine("Hat " + i, angle);
            }

            for(int i = 0; i < customJoystick.GyroscopeCount; i++) {
                int valueLength = customJoystick.Gyroscopes[i].valueLength;
                string arrayValues = "";
                // Joins the raw components as "[0]: 0.100 [1]: 0.200", with a space only between
                // entries.
                for(int j = 0; j < valueLength; j++) {
                    float x = customJoystick.Gyroscopes[i].rawValue[j];
                    arrayValues += "[" + j + "]: " + x.ToString("f3");
                    if(j < valueLength - 1) {
                        arrayValues += " ";
                    }
                }
                DrawLine("Gyro " + i, arrayValues);
            }

            for(int i = 0; i < customJoystick.AccelerometerCount; i++) {
                int valueLength = customJoystick.Accelerometers[i].valueLength;
                string arrayValues = "";
                for(int j = 0; j < valueLength; j++) {
                    float x = customJoystick.Accelerometers[i].rawValue[j];
                    arrayValues += "[" + j + "]: " + x.ToString("f3");
                    if(j < valueLength - 1) {
                        arrayValues += " ";
                    }
                }
                DrawLine("Accelerometer " + i, arrayValues);
            }

            // Show touchpads
            for(int i = 0; i < customJoystick.TouchpadCount; i++) {
                HIDTouchpad touchpad = customJoystick.Touchpads[i];
                // Each touch contributes four lines to one block, drawn with DrawDetailLine so the
                // multi-line text sits under its own label.
                int touchDataCount = touchpad.values.Length;
                string text = "";
                for(int j = 0; j < touchDataCount; j++) {
                    HIDTouchpad.TouchData touchData = touchpad.values[j];
                    text += "Touch " + j + ": Is Touching = " + touchData.isTouching + "\n";
                    text += "Touch " + j + ": Touch Id = " + touchData.touchId + "\n";
                    text += "Touch " + j + ": Position = " + touchData.positionX + ", " + touchData.positionY + "\n";
                    text += "Touch " + j + ": Abs Position = " + touchData.positionAbsX + ", " + touchData.positionAbsY + " (" + touchData.positionRawX + ", " + touchData.positionRawY + ")\n";
                }
                DrawDetailLine("Touchpad " + i, text);
            }

            string buttonString = "";
            for(int i = 0; i < customJoystick.ButtonCount; i++) {
                // Only buttons reported as on are listed, comma-separated.
                bool isOn = customJoystick.GetButtonById(i);
                if(isOn) {
                    if(buttonString != "") {
                        buttonString += ", ";
                    }
                    buttonString += i;
                }
            }
            DrawLine("Buttons ", buttonString);
        }

        keyPressText.text = displayString;
    }

    /// <summary>
    /// A null value is printed as "NULL" so a missing string such as a serial number still gives a
    /// line.
    /// </summary>
    void DrawLine(string label, object value) {
        if(value == null) value = "NULL";
        displayString += label + " = " + value.ToString() + "\n";
    }

    void DrawDetailLine(string label, object value) {
        displayString += label + ":\n" + value.ToString() + "\n";
    }

    /// <summary>
    /// Nulling the manager after Dispose makes a second call a no-op.
    /// </summary>
    public void OnDestroy() {
        if(joystickSource != null) {
            joystickSource.Dispose();
            joystickSource = null;
        }
    }

    void RestartJoystickSource() {
        // Replaces the whole entry list, so any values cached in the old entries are dropped and
        // start fresh.
        List<HidJoystickBase> infos = QueryJoysticks();
        CreateJoystickEntries(infos);
    }

    List<HidJoystickBase> QueryJoysticks() {
        // Calls this before GetJoysticks so the manager's list is refreshed first. Its return
        // value is not needed here. The result is copied into a new List.
        joystickSource.GetJoystickCountRefreshed();
        return new List<HidJoystickBase>(joystickSource.GetJoysticks());
    }
    
    void CreateJoystickEntries(List<HidJoystickBase> infos) {
        // Creates one entry per reported joystick in the manager's order, which is the order the +
        // and - keys step through. Each one is logged.
        joysticks = new List<JoystickEntry>();
        for(int i = 0; i < infos.Count; i++) {
            joysticks.Add(new JoystickEntry(infos[i]));
            Rewired.Logger.Log("Found joystick! :\n" + "ProductName: \"" + infos[i].ProductName + "\"\n" + "Manufacturer: \"" + infos[i].ManufacturerName + "\"");
        }
    }

    /// <summary>
    /// RequestRefresh and ScheduleRefresh both only set the flag. The rebuild happens in the next
    /// Update.
    /// </summary>
    public void RequestRefresh() {
        restartSource = true;
    }

    public void ScheduleRefresh() {
        restartSource = true;
    }

    #region Event Handlers

    void JoystickSource_ElementChanged(IJoystick joystick, int type, int stickIndex, int elementIndex, int value) {
        if(joystick == null) return;
        // Compares by object identity and does not stop at the first match, so every entry
        // wrapping this joystick receives the value.
        for(int i = 0; i < joysticks.Count; i++) {
            if(joysticks[i].Joystick != joystick) continue;
            joysticks[i].SetStickAxis((StickAxis)type, stickIndex, elementIndex, value);
        }
    }

    void JoystickSource_DeviceConnected() {
        RequestRefresh();
    }

    void JoystickSource_DeviceRemoved() {
        ScheduleRefresh();
    }

    #endregion

    private partial class JoystickEntry {

        public int CachedAxisIndex;
        public int CachedStickIndex;
        public readonly int StickCount;
        /// <summary>
        /// The Last counts start equal to the current counts when the entry is built from the
        /// joystick.
        /// </summary>
        public int AxisCount;
        public int HatCount;
        public int ButtonCount;
        public int ElementCount;
        public int LastAxisCount;
        public int LastButtonCount;
        public int LastHatCount;
        public readonly AxisData[] Axes;
        public readonly StickData[] Sticks;
        public readonly HidJoystickBase Joystick;

        public JoystickEntry(HidJoystickBase joy) {
            Joystick = joy;
            // For custom-driver devices StickCount is 0 and Sticks stays null, so SetStickAxis
            // rejects any stick-based event for them.
            StickCount = joy.DeviceCategory == SimpleToggle.Off ? (joy as XboxHidJoystick).CollectionCount : 0;
            AxisCount = joy.AxisCount;
            HatCount = joy.HatCount;
            ButtonCount = joy.ButtonCount;
            LastAxisCount = AxisCount;
            LastButtonCount = ButtonCount;
            LastHatCount = HatCount;
            CachedStickIndex = -1;
            CachedAxisIndex = -1;
            // Counts each hat as 8 elements alongside the buttons, for example 10 buttons and 2
            // hats give 10 + 2 * 8 = 26.
            ElementCount = ButtonCount + HatCount * 8;

            if(StickCount > 0 && joy.DeviceCategory == SimpleToggle.Off) {
                Sticks = new StickData[StickCount];
                for(int i = 0; i < StickCount; i++) {
                    Sticks[i] = new StickData((joy as XboxHidJoystick).GetCollection(i));
                }
            }

            // Axes is only allocated when there are buttons. SetButtonValue's range check keeps
            // indexes inside it.
            if(ButtonCount > 0) {
                Axes = new AxisData[ButtonCount];
                for(int i = 0; i < ButtonCount; i++) {
                    // A button is treated as pressure-sensitive when the joystick reports that
                    // button as pressure-sensitive.
                    Axes[i] = new AxisData(joy.IsButtonPressureSensitive(i));
                }
            }
        }

        /// <summary>
        /// Update polls the device for the given loop, and ResetState clears its per-frame flags.
        /// Update calls the first on every entry before the second.
        /// </summary>
        public void UpdateJoystick(UpdateLoopType updateLoop) {
            Joystick.Update(updateLoop);
        }

        public void ResetState() {
            Joystick.ClearWasTrueThisFrame();
        }

        /// <summary>
        /// The incoming int type is cast to StickAxis, so the enum's numeric values must match what
        /// the callback sends. AxisX writes the X value, and OtherAxis writes the "other" slot at
        /// elementIndex.
        /// </summary>
        public void SetStickAxis(StickAxis type, int stickIndex, int elementIndex, int value) {
            // Buttons belong to no stick, so a device with buttons and no stick has them too.
            if(type == StickAxis.Button) {
                SetButtonValue(elementIndex, value);
                return;
            }
            // Checked only after the button case, since button events carry no meaningful stick
            // index.
            if(stickIndex < 0 || stickIndex >= StickCount) throw new ArgumentOutOfRangeException("stickIndex");
            StickData stick = Sticks[stickIndex];
            // A type value outside the handled cases does nothing.
            switch(type) {
                case StickAxis.AxisX:
                    if(!stick.HasXAxis) throw new Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
                    stick.XValue = value;
                    break;
                case StickAxis.AxisY:
                    if(!stick.HasYAxis) throw new Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
                    stick.YValue = value;
                    break;
                case StickAxis.OtherAxis:
                    stick.SetOtherValue(elementIndex, value);
                    break;
                case StickAxis.Hat:
                    stick.SetHatValue(elementIndex, value);
                    break;
            }
        }

        private void SetButtonValue(int index, int value) {
            // Validates against ButtonCount, which also sizes Axes, so a valid index always has an
            // AxisData.
            if(index < 0 || index >= ButtonCount) throw new ArgumentOutOfRangeException("index");
            Axes[index].RawValue = value;
        }

        public class StickData {

            public readonly bool HasXAxis;
            public readonly bool HasYAxis;
            public readonly int OtherCount;
            public readonly int HatCount;

            public int XValue;
            public int YValue;

            public readonly int[] OtherValues;
            public readonly int[] HatValues;

            public StickData(HidElementCollection stick) {

                // X is taken as present when the collection's first element exists and Y when its
                // last element exists. A value sent to a missing axis throws in SetStickAxis.
                this.HasXAxis = stick.FirstElement != null;
                this.HasYAxis = stick.LastElement != null;

                this.OtherCount = stick.FieldElementCount;
                this.HatCount = stick.CollectionElementCount;

                // The arrays are only allocated for counts above zero. With a count of zero the
                // display loops and range checks never reach the null array.
                if(OtherCount > 0) {
                    OtherValues = new int[OtherCount];
                }

                if(HatCount > 0) {
                    HatValues = new int[HatCount];
                    for(int i = 0; i < HatCount; i++) {
                        // Hats start at -1 so a hat that has not reported yet displays -1 rather
                        // than 0.
                        HatValues[i] = -1;
                    }
                }
            }

            public void SetOtherValue(int index, int value) {
                if(index < 0 || index >= OtherCount) throw new ArgumentOutOfRangeException("index");
                OtherValues[index] = value;
            }

            public void SetHatValue(int index, int value) {
                if(index < 0 || index >= HatCount) throw new ArgumentOutOfRangeException("index");
                HatValues[index] = value;
            }
        }

        public class AxisData {

            public readonly bool IsPressureSensitive;
            public float NormalizedValue;
            public bool IsPressed;

            /// <summary>
            /// The property is write-only. Setting it recomputes IsPressed and NormalizedValue,
            /// which the display reads.
            /// </summary>
            public int RawValue {
                set {
                    _rawValue = value;
                    // A non-sensitive button is pressed for any positive value, for example 1
                    // gives pressed at 1.0 and 0 gives released at 0.0.
                    if(!IsPressureSensitive) {
                        IsPressed = value > 0;
                        this.NormalizedValue = IsPressed ? 1.0f : 0.0f;
                    }
                    else {
                        if(value <= 0) {
                            IsPressed = false;
                            this.NormalizedValue = 0.0f;
                        }
                        else {
                            // Scales by 65536 and clamps, for example 32768 gives 0.5, 16384 gives
                            // 0.25, and 70000 is clamped to 1.0. Zero or negative values are
                            // handled above as released.
                            this.NormalizedValue = MathTools.Clamp(value / 65536.0f, 0.0f, 1.0f);
                            IsPressed = true;
                        }
                    }
                }
            }
            private int _rawValue;

            public AxisData(bool isPressureSensitive) {
                this.IsPressureSensitive = isPressureSensitive;
            }
        }
    }

    #region Enums

    /// <summary>
    /// The numbers are fixed explicitly so the int type from the element-changed callback maps to
    /// the right case.
    /// </summary>
    private enum StickAxis {
        AxisX = 0,
        AxisY = 1,
        OtherAxis = 2,
        Hat = 3,
        Button = 4,
    }

    #endregion
}
