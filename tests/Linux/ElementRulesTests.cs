/*
 * Unit-tests the Linux plug-in's rules for single elements and devices, mostly without running
 * frames. Axis and hat inputs come from NativeRecord ranges built by AbsInfo, and the tests check
 * the centre, scaled and angle values that result. Device tests build DeviceInfo objects and
 * compare their identity and instance GUIDs. Only the hat test touches the engine clock, which it
 * moves forward with EngineLoop.RunFrame.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Tests.Linux {

    /// <summary>
    /// The Linux plug-in's rules for raw element values, device requests and device identity.
    /// </summary>
    public class ElementRulesTests {

        /// <summary>
        /// Builds a native range record that also carries a current value; the tests pass it where
        /// an AxisCalibration, an absolute axis or a DirectionalPad range is wanted.
        /// </summary>
        private static NativeRecord AbsInfo(int value, int min, int max) {
            return new NativeRecord { Value = value, Minimum = min, Maximum = max };
        }

        /// <summary>
        /// Every case expects IsAbsolute to be true, even the empty 5..5 range. In the signed case,
        /// (-100 + 200) / 2 gives 50; in the unsigned case, (255 + 1) / 2 gives 128.
        /// </summary>
        [Theory]
        [InlineData(-100, 200, 50)]   // signed range: the midpoint
        [InlineData(0, 255, 128)]     // unsigned range: half of max + 1
        [InlineData(5, 5, 0)]         // invalid range: taken as the signed 16-bit range
        [InlineData(-10, -1, 0)]      // no positive maximum
        public void AxisCalibration_FindsTheCentreOfEachKindOfRange(int min, int max, int zero) {
            AxisCalibration calibration = AbsInfo(0, min, max);
            Assert.True(calibration.IsAbsolute);
            Assert.Equal(zero, calibration.Zero);
        }

        [Fact]
        public void AbsoluteAxis_ScalesToMinusOneToOneAndSnapsTheCentre() {
            // On the full signed 16-bit range both ends reach full scale even though the range is
            // uneven: 32767 reads exactly 1 and -32768 reads exactly -1. On 0..255 the centre is
            // 128, as in the calibration theory above, so a value of 128 reads 0.
            Assert.Equal(1f, LinuxJoystickDataSource_Axis.CreateAbsolute(0, AbsInfo(32767, -32768, 32767)).Value);
            Assert.Equal(-1f, LinuxJoystickDataSource_Axis.CreateAbsolute(0, AbsInfo(-32768, -32768, 32767)).Value);
            Assert.Equal(0f, LinuxJoystickDataSource_Axis.CreateAbsolute(2, AbsInfo(128, 0, 255)).Value);
            // A -1..1 axis pushed to 1 reads 1, not the centre.
            Assert.Equal(1f, LinuxJoystickDataSource_Axis.CreateAbsolute(3, AbsInfo(1, -1, 1)).Value);
        }

        [Fact]
        public void RelativeAxis_AccumulatesDeltas() {
            // Deltas add up: 25 + 25 gives 50, which reads 0.5 on this axis whose range runs from
            // -100 to 100.
            var axis = LinuxJoystickDataSource_Axis.CreateRelative(0, new TimedRange(-100, 100, 0, 0f));
            axis.AddDelta(25, 0);
            axis.AddDelta(25, 0);
            Assert.Equal(0.5f, axis.Value);
        }

        [Fact]
        public void HatAngle_IgnoresTheFirstSecondThenGivesHundredthsOfDegreesClockwiseFromUp() {
            // Right after it is built, the hat ignores updates and reads -1, meaning centred. Once
            // the engine clock is past one second, updates count. The hat keeps earlier updates,
            // so one call can combine with the last: after 9000 (right), the next call gives 4500
            // (up-right). The pair at 57 and 58 ends at 27000 (left), and the last call brings it
            // back to -1.
            var hat = new DirectionalPad(16, 17, AbsInfo(0, -1, 1), AbsInfo(0, -1, 1));
            hat.UpdateAxis(1, 0, 0);
            Assert.Equal(-1, hat.Angle);

            // Moves engine time forward by 1.1 seconds, past the hat's one-second gate.
            UnityEngine.EngineLoop.RunFrame(1.1f);
            hat.UpdateAxis(1, 0, 0);
            Assert.Equal(9000, hat.Angle);
            hat.UpdateAxis(-1, 1, 0);
            Assert.Equal(4500, hat.Angle);
            hat.UpdateAxis(-1, 0, 0);
            hat.UpdateAxis(0, 1, 0);
            Assert.Equal(27000, hat.Angle);
            hat.UpdateAxis(0, 0, 0);
            Assert.Equal(-1, hat.Angle);
        }

        [Fact]
        public unsafe void Utf8Pointer_DecodesUpToTheTerminatorAndNullAsEmpty() {
            // A null pointer decodes to an empty string and does not throw.
            Assert.Equal(string.Empty, (string)new Utf8Pointer(null));

            // The accented letter and the snowman need two and three UTF-8 bytes, so this checks
            // multi-byte decoding. The 300-character name shows the decoding has no length cap
            // below 300 bytes.
            string name = "Manette \u00e9 \u2603";
            string longName = new string('x', 300);
            foreach (string text in new[] { name, longName }) {
                // The bytes after the zero byte must not show up in the result, so decoding stops
                // at the first terminator.
                byte[] bytes = Encoding.UTF8.GetBytes(text + "\0tail");
                // fixed pins the array, so the raw pointer stays valid while Utf8Pointer reads
                // from it.
                fixed (byte* p = bytes) {
                    Assert.Equal(text, (string)new Utf8Pointer(p));
                }
            }
        }

        [Fact]
        public void DeviceMatching_NeedsIdsDescriptionBluetoothAndNode() {
            // Each call makes a new, equal DeviceInfo, so changing one of them never changes the
            // baseline a.
            Func<DeviceInfo> make = () => new DeviceInfo { VendorId = 0x1209, ProductId = 1, Description = "Pad", BaseKey = "/dev/input/event3" };
            DeviceInfo a = make();
            Assert.True(a.IsSameDevice(make()));
            Assert.False(a.IsSameDevice(null));

            // Each change alters exactly one field. A difference in any one of vendor, product,
            // description, Bluetooth flag or device node is enough to break the match.
            var changes = new Action<DeviceInfo>[] {
                d => d.VendorId = 2, d => d.ProductId = 2, d => d.Description = "Other",
                d => d.IsBluetooth = true, d => d.BaseKey = "/dev/input/event4",
            };
            foreach (var change in changes) {
                DeviceInfo b = make();
                change(b);
                Assert.False(a.IsSameDevice(b));
            }

            DeviceInfo c = make();
            // The GUID depends only on the fields: two equal devices get the same GUID, and
            // changing only BaseKey, then recomputing, gives a different one.
            a.ComputeInstanceGuid();
            c.ComputeInstanceGuid();
            Assert.Equal(a.InstanceGuid, c.InstanceGuid);
            // PidVid takes the product id first, then the vendor id.
            Assert.Equal(new Rewired.PidVid(1, 0x1209), a.VendorProductId);
            c.BaseKey = "/dev/input/event4";
            c.ComputeInstanceGuid();
            Assert.NotEqual(a.InstanceGuid, c.InstanceGuid);
        }
    }
}
