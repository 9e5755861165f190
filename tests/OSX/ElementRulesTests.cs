/*
 * Builds HID device descriptions with the SimulatedHid helpers and checks how XboxHidJoystick
 * groups elements into collections and counts axes, hats and buttons. Private scaling methods are
 * reached by name through Call. HidAxisItem and HidHatSwitchItem values are checked directly from
 * raw report values.
 */
extern alias OSX;

using Xunit;
using static Tests.OSX.SimulatedHid;

namespace Tests.OSX {

    /// <summary>
    /// The macOS plug-in's rules for a HID joystick's elements: how they group into sticks,
    /// buttons and hats, and how raw values scale.
    /// </summary>
    public class ElementRulesTests {

        [Fact]
        public void Elements_GroupIntoSticksPerLevelAndButtonsByUsage() {
            // The sample gamepad gives two collections. The nested one, index 0, has no first
            // element but two field elements. The main one has stick cookies 10 and 11, fields 12
            // and 13, and the collection element 14 that the hat test reads.
            OSX::XboxHidJoystick joystick = OSX::XboxHidJoystick.TryCreate(Gamepad());

            // The nested level's stick is completed first.
            Assert.Equal(2, joystick.CollectionCount);
            OSX::HidElementCollection nested = joystick.GetCollection(0), main = joystick.GetCollection(1);
            Assert.Null(nested.FirstElement);
            Assert.Equal(2, nested.FieldElementCount);
            Assert.Equal(10u, main.FirstElement.Cookie);
            Assert.Equal(11u, main.LastElement.Cookie);
            Assert.Equal(new[] { 12u, 13u }, new[] { main.GetFieldElement(0).Cookie, main.GetFieldElement(1).Cookie });
            Assert.Equal(14u, main.GetCollectionElement(0).Cookie);

            Assert.Equal(6, joystick.AxisCount);
            Assert.Equal(1, joystick.HatCount);
            // The vendor-page element is neither; buttons are sorted by usage.
            Assert.Equal(4, joystick.ButtonCount);
            // The first button by usage has cookie 20. Button 3 reports pressure and button 0 does
            // not.
            Assert.Equal(20u, joystick.HidElements[0].Cookie);
            Assert.False(joystick.IsButtonPressureSensitive(0));
            Assert.True(joystick.IsButtonPressureSensitive(3));
        }

        [Fact]
        public void Device_WithoutJoystickCollectionIsNotAJoystick() {
            // A device set up as a mouse, whose only element is a 0x30 axis, gives null.
            Assert.Null(OSX::XboxHidJoystick.TryCreate(Device("Mouse", 1, 1, "M", Element(1, 2, 1, 0, 0, false, Element(1, 0x30, 2, -127, 127)))));
        }

        [Fact]
        public void StickValues_ScaleTheLogicalRangeOntoPlusMinus65536() {
            OSX::XboxHidJoystick joystick = OSX::XboxHidJoystick.TryCreate(Gamepad());
            OSX::HidElement x = joystick.GetCollection(1).FirstElement;
            // The stick's logical range 0..255 maps its ends onto -65536 and 65536. For a pressure
            // button, 0 and 255 map to 0 and 65536.
            Assert.Equal(-65536, Call(joystick, "ScaleValue", x, 0, false));
            Assert.Equal(65536, Call(joystick, "ScaleValue", x, 255, false));
            // Pressure buttons scale onto 0..65536.
            Assert.Equal(65536, Call(joystick, "ScaleValue", joystick.HidElements[3], 255, true));
            Assert.Equal(0, Call(joystick, "ScaleValue", joystick.HidElements[3], 0, true));

            // A wrapping element's value past its maximum continues from its minimum.
            OSX::XboxHidJoystick dial = OSX::XboxHidJoystick.TryCreate(Device("Dial", 1, 2, "D", Element(1, 4, 1, 0, 0, false, Element(1, 0x37, 2, 0, 359, true))));
            Assert.Equal(-65536, Call(dial, "ScaleValue", dial.GetCollection(0).GetFieldElement(0), 360, false));
        }

        [Fact]
        public void HatValues_SplitTheCircleOverTheLogicalPositionsOrCentre() {
            OSX::XboxHidJoystick joystick = OSX::XboxHidJoystick.TryCreate(Gamepad());
            // 2 gives 9000, so each logical step is 4500, which splits the circle into eight
            // positions. 8 lies outside them and reads -1, centred.
            OSX::HidElement hat = joystick.GetCollection(1).GetCollectionElement(0);
            Assert.Equal(0, Call(joystick, "GetHatAngle", hat, 0));
            Assert.Equal(9000, Call(joystick, "GetHatAngle", hat, 2));
            Assert.Equal(-1, Call(joystick, "GetHatAngle", hat, 8));
        }

        [Fact]
        public void ReportAxis_MapsOntoPlusMinus65535AroundItsCentre() {
            // On 0..255, 0 maps to -65535, 255 to 65535, and 127 is the centre, 0.
            var axis = new OSX::HidAxisItem(0, 1, 0x30, 0, 8, 0, 255, 0, 255, 0, 0, 0, false);
            axis.rawValue = 0;
            Assert.Equal(-65535, axis.Value);
            axis.rawValue = 255;
            Assert.Equal(65535, axis.Value);
            axis.rawValue = 127;
            Assert.Equal(0, axis.Value);

            // A signed 8-bit field reported unextended: 0x80 is -128.
            var signed = new OSX::HidAxisItem(0, 1, 0x30, 0, 8, -128, 127, -128, 127, 0, 0, 0, false);
            signed.rawValue = 0x80;
            Assert.Equal(-65535, signed.Value);

            // An axis button rests at 0 and reads 0..65535.
            var trigger = new OSX::HidAxisItem(0, 2, 0xC5, 0, 8, 0, 255, 0, 255, 0, 0, 0, true);
            Assert.Equal(0, trigger.Value);
            trigger.rawValue = 255;
            Assert.Equal(65535, trigger.Value);
        }

        [Fact]
        public void ReportHat_GivesEighthsOfTheCircleAndMinusOneOutsideItsRange() {
            // Before any raw value is set, Value reads -1. Raw 3 on 0..7 is three eighths of the
            // circle: 3 × 4500 = 13500.
            var hat = new OSX::HidHatSwitchItem(0, 1, 0x39, 0, 4, 0, 7, 0, 315, 0, 0, 0);
            Assert.Equal(-1, hat.Value);
            hat.rawValue = 3;
            Assert.Equal(13500, hat.Value);
        }
    }
}
