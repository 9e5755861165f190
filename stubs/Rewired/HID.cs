// Stand-in for the input library core (Rewired), which is not in the repository: the types of
// Rewired.HID and Rewired.HID.Drivers through which a plug-in reads devices with the core's own
// HID drivers. The stand-in has no drivers; these are the contract a driver fills.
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
        /// The kinds of device the core has drivers for. The stand-in has none.
        /// </summary>
        public enum DriverType {
            None = 0,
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
        /// The driver for a vendor and product id; None, as the stand-in has no drivers.
        /// </summary>
        public static DriverType FindDriverId(int vendorId, int productId) {
            return DriverType.None;
        }

        /// <summary>
        /// A new driver of the type, or null when there is none.
        /// </summary>
        public static HIDDeviceDriver GetDriver(DriverType driverType, InitArgs args) {
            return null;
        }

        /// <summary>
        /// What a driver is given about its device: the update loops, the connection, the ranges it
        /// scales axes and hats to, the report sizes, and the device's report writers and
        /// feature-report reader.
        /// </summary>
        public class InitArgs {
            public readonly Config.UpdateLoopSetting updateLoop;
            public readonly DeviceConnectionType connectionType;
            public readonly int axisMax;
            public readonly int axisMin;
            public readonly int hatNeutralValue;
            public readonly int hatStep;
            public readonly int maxInputReportSize;
            public readonly int maxOutputReportSize;
            public readonly Func<OutputReport, bool> writeReport;
            public readonly Func<OutputReport, bool> writeReportQueued;
            public readonly Func<byte, byte[]> getFeatureReport;

            public InitArgs(Config.UpdateLoopSetting updateLoop, DeviceConnectionType connectionType, int axisMax, int axisMin, int hatNeutralValue, int hatStep,
                int maxInputReportSize, int maxOutputReportSize, Func<OutputReport, bool> writeReport, Func<OutputReport, bool> writeReportQueued, Func<byte, byte[]> getFeatureReport) {
                this.updateLoop = updateLoop;
                this.connectionType = connectionType;
                this.axisMax = axisMax;
                this.axisMin = axisMin;
                this.hatNeutralValue = hatNeutralValue;
                this.hatStep = hatStep;
                this.maxInputReportSize = maxInputReportSize;
                this.maxOutputReportSize = maxOutputReportSize;
                this.writeReport = writeReport;
                this.writeReportQueued = writeReportQueued;
                this.getFeatureReport = getFeatureReport;
            }
        }
    }
}
