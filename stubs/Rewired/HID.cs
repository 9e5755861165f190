// Stand-in for the input library core (Rewired), which is not in the repository: the types of
// Rewired.HID and Rewired.HID.Drivers through which a plug-in reads devices with the core's own
// HID drivers: the contract a driver fills, and one plain driver, for the simulated gamepad.
using System;

namespace Rewired.HID {

    public enum DeviceConnectionType {
        Unknown = 0,
        USB = 1,
        Bluetooth = 2,
    }

    /// <summary>
    /// An output report in native memory: the report id in the first byte, then its data.
    /// </summary>
    public struct OutputReport {
        public IntPtr buffer;
        public int reportLength;

        public OutputReport(IntPtr buffer, int reportLength) {
            this.buffer = buffer;
            this.reportLength = reportLength;
        }

        public bool IsValid {
            get { return buffer != IntPtr.Zero && reportLength > 0; }
        }
    }

    /// <summary>
    /// Passes a driver's output reports to the device's writer, one at a time, until disposed.
    /// </summary>
    public class HidOutputReportHandler : IDisposable {

        private readonly object _lock = new object();
        private Func<OutputReport, bool> _write;

        public HidOutputReportHandler(Func<OutputReport, bool> write) {
            _write = write;
        }

        public bool WriteReport(OutputReport report) {
            lock(_lock) {
                if(_write == null) return false;
                return _write(report);
            }
        }

        public void Dispose() {
            lock(_lock) {
                _write = null;
            }
        }
    }

    /// <summary>
    /// Where a value lies in a device's input report, and its ranges, as its descriptor gives them.
    /// </summary>
    public struct HIDElementInfo {
        public ushort usagePage;
        public ushort usage;
        public int dataIndex;
        public int bitSize;
        public int logicalMin;
        public int logicalMax;
        public int physicalMin;
        public int physicalMax;
        public uint units;
        public uint unitsExp;
    }

    public class HIDAxis {
        public byte reportId;
        public HIDElementInfo hidInfo;
        public int rawValue;
    }

    public class HIDHat {
        public byte reportId;
        public HIDElementInfo hidInfo;
        public int rawValue;
    }

    public class HIDButton {
        public bool rawValue;
        public double timestamp;
    }

    /// <summary>
    /// An element whose values a driver keeps for each update loop.
    /// </summary>
    public abstract class HIDControllerElementWithDataSet {
        public abstract void Update(UpdateLoopType updateLoop);
    }

    public abstract class HIDGyroscope : HIDControllerElementWithDataSet {
        public int valueLength;
        public float[] rawValue;
    }

    public class HIDAccelerometer {
        public int valueLength;
        public float[] rawValue;
    }

    public class HIDTouchpad {
        public TouchData[] values;

        public struct TouchData {
            public bool isTouching;
            public int touchId;
            public float positionX;
            public float positionY;
            public float positionAbsX;
            public float positionAbsY;
            public int positionRawX;
            public int positionRawY;
        }
    }
}

namespace Rewired.HID.Drivers {

    /// <summary>
    /// A driver that reads one kind of device from its raw input reports.
    /// </summary>
    public abstract class HIDDeviceDriver : IDisposable {

        /// <summary>
        /// The kinds of device the core has drivers for.
        /// </summary>
        public enum DriverType {
            None = 0,
            SimpleGamepad = 1,
        }

        public HIDAxis[] axes;
        public HIDHat[] hats;
        public HIDButton[] buttons;
        public HIDAccelerometer[] accelerometers;
        public HIDGyroscope[] gyroscopes;
        public HIDTouchpad[] touchpads;

        public abstract int ButtonCount { get; }
        public abstract int AxisCount { get; }
        public abstract int HatCount { get; }
        public abstract int AccelerometerCount { get; }
        public abstract int GyroscopeCount { get; }
        public abstract int TouchpadCount { get; }
        public abstract int VibrationMotorCount { get; }

        public abstract Controller.Extension CreateControllerExtension();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void ParseInputReport(IntPtr report, int length, double timestamp);
        public abstract void Dispose();

        /// <summary>
        /// The driver for a vendor and product id, or None.
        /// </summary>
        public static DriverType FindDriverId(int vendorId, int productId) {
            if(vendorId == SimpleGamepadDriver.VendorId && productId == SimpleGamepadDriver.ProductId) return DriverType.SimpleGamepad;
            return DriverType.None;
        }

        /// <summary>
        /// A new driver of the type, or null when there is none.
        /// </summary>
        public static HIDDeviceDriver GetDriver(DriverType driverType, InitArgs args) {
            if(driverType == DriverType.SimpleGamepad) return new SimpleGamepadDriver();
            return null;
        }

        /// <summary>
        /// What a driver is given about its device: the update loops, the connection, the ranges it
        /// scales axes and hats to, the report sizes, and the device's report writers and
        /// feature-report reader. The one driver here needs none of it, so none is kept.
        /// </summary>
        public class InitArgs {
            public InitArgs(Config.UpdateLoopSetting updateLoop, DeviceConnectionType connectionType, int axisMax, int axisMin, int hatNeutralValue, int hatStep,
                int maxInputReportSize, int maxOutputReportSize, Func<OutputReport, bool> writeReport, Func<OutputReport, bool> writeReportQueued, Func<byte, byte[]> getFeatureReport) {
            }
        }
    }

    /// <summary>
    /// The driver of a plain USB gamepad (1209:0002) whose 7-byte input report, with no report id,
    /// holds X, Y, Z and Rz (a byte each, 0-255), the hat in the low half of the fifth byte (0-7
    /// clockwise from up, 8 centred) and buttons 1-12 as bits of the last two bytes.
    /// </summary>
    public class SimpleGamepadDriver : HIDDeviceDriver {

        public const int VendorId = 0x1209;
        public const int ProductId = 0x0002;
        private const int ReportLength = 7;

        public SimpleGamepadDriver() {
            ushort[] usages = { 0x30, 0x31, 0x32, 0x35 };
            axes = new HIDAxis[usages.Length];
            for(int i = 0; i < axes.Length; i++) {
                axes[i] = new HIDAxis { hidInfo = new HIDElementInfo { usagePage = 1, usage = usages[i], dataIndex = i, bitSize = 8, logicalMax = 255 } };
            }
            hats = new[] { new HIDHat { hidInfo = new HIDElementInfo { usagePage = 1, usage = 0x39, dataIndex = 4, bitSize = 4, logicalMax = 7 }, rawValue = 8 } };
            buttons = new HIDButton[12];
            for(int i = 0; i < buttons.Length; i++) buttons[i] = new HIDButton();
            accelerometers = new HIDAccelerometer[0];
            gyroscopes = new HIDGyroscope[0];
            touchpads = new HIDTouchpad[0];
        }

        public override int ButtonCount { get { return buttons.Length; } }
        public override int AxisCount { get { return axes.Length; } }
        public override int HatCount { get { return hats.Length; } }
        public override int AccelerometerCount { get { return 0; } }
        public override int GyroscopeCount { get { return 0; } }
        public override int TouchpadCount { get { return 0; } }
        public override int VibrationMotorCount { get { return 0; } }

        /// <summary>
        /// The gamepad has no features beyond its elements.
        /// </summary>
        public override Controller.Extension CreateControllerExtension() {
            return null;
        }

        public override void Update(UpdateLoopType updateLoop) {
        }

        public override void ParseInputReport(IntPtr report, int length, double timestamp) {
            if(length < ReportLength) return;
            var data = new byte[ReportLength];
            System.Runtime.InteropServices.Marshal.Copy(report, data, 0, ReportLength);
            for(int i = 0; i < axes.Length; i++) axes[i].rawValue = data[i];
            hats[0].rawValue = data[4] & 0x0F;
            int bits = data[5] | data[6] << 8;
            for(int i = 0; i < buttons.Length; i++) {
                buttons[i].rawValue = (bits >> i & 1) != 0;
                buttons[i].timestamp = timestamp;
            }
        }

        public override void Dispose() {
        }
    }
}
