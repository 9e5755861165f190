// Stand-in for the input library core (Rewired), which is not in the repository: hardware maps,
// which say where each of a controller's elements comes from on one platform.
using System;

namespace Rewired.Data.Mapping {

    /// <summary>
    /// A kind of controller: its type GUID, and where its elements come from on each platform.
    /// </summary>
    public class HardwareJoystickMap : UnityEngine.ScriptableObject {

        public Guid Guid;

        /// <summary>
        /// The part of a map for one input platform.
        /// </summary>
        public abstract class Platform {
            public readonly InputPlatform platform;

            protected Platform(InputPlatform platform) {
                this.platform = platform;
            }
        }

        public class Platform_Linux_Base : Platform {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public Platform_Linux_Base() : base(InputPlatform.Linux) {
            }

            public class Axis {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceAxis;
                public int sourceButton;
                public Pole buttonAxisContribution;
                public int sourceHat;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
            }

            public class Button {
                public HardwareElementSourceTypeWithHat sourceType;
                public bool ignoreIfButtonsActive;
                public int[] ignoreIfButtonsActiveButtons = new int[0];
                public bool requireMultipleButtons;
                public int[] requiredButtons = new int[0];
                public int sourceButton;
                public int sourceAxis;
                public float axisDeadZone;
                public Pole sourceAxisPole;
                public int sourceHat;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }

        /// <summary>
        /// The macOS part of a map: axes and buttons read from the sticks (element collections),
        /// buttons and hats of a HID joystick.
        /// </summary>
        public class Platform_OSX_Base : Platform {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public Platform_OSX_Base() : base(InputPlatform.OSX) {
            }

            public class Axis {
                public HardwareElementSourceTypeWithHat sourceType;
                public Platforms.OSXAxis sourceAxis;
                public int sourceStick;
                public int sourceOtherAxis;
                public int sourceButton;
                public Pole buttonAxisContribution;
                public int sourceHat;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
                /// <summary>
                /// When set, the axis rests at axisZero (-1 to 1) until the device reports it.
                /// </summary>
                public bool calibrateAxis;
                public float axisZero;
            }

            public class Button {
                public HardwareElementSourceTypeWithHat sourceType;
                public bool ignoreIfButtonsActive;
                public int[] ignoreIfButtonsActiveButtons = new int[0];
                public bool requireMultipleButtons;
                public int[] requiredButtons = new int[0];
                public int sourceButton;
                public Platforms.OSXAxis sourceAxis;
                public int sourceStick;
                public int sourceOtherAxis;
                public float axisDeadZone;
                public Pole sourceAxisPole;
                public int sourceHat;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }

        /// <summary>
        /// A map part whose elements a plug-in's own code (a driver) defines.
        /// </summary>
        public abstract class Platform_Custom : Platform {

            protected Platform_Custom(InputPlatform platform) : base(platform) {
            }

            public class Element {
                /// <summary>
                /// 0: a button, 1: an axis, 2: a hat.
                /// </summary>
                public int sourceType;
                public int sourceAxis;
                public int sourceButton;
                public float axisDeadZone;
            }

            public class Axis : Element {
                public Pole buttonAxisContribution;
                public bool invert;
            }

            public class Button : Element {
                public Pole sourceAxisPole;
            }
        }

        /// <summary>
        /// The part of a map for controllers read through the core's own HID drivers.
        /// </summary>
        public class Platform_InternalDriver_Base : Platform_Custom {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public Platform_InternalDriver_Base() : base(InputPlatform.InternalDriver) {
            }

            public new class Axis : Platform_Custom.Axis {
                public int sourceHat;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
            }

            public new class Button : Platform_Custom.Button {
                public int sourceHat;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }
    }

    public struct HardwareMapIdentifier {
        public Guid guid;
    }

    /// <summary>
    /// The map the game's side of the library keeps for a connected controller.
    /// </summary>
    public class HardwareControllerMap_Game {
        public readonly string controllerName;
        public readonly int axisCount;
        public readonly int buttonCount;

        public HardwareControllerMap_Game(string controllerName, int axisCount, int buttonCount) {
            this.controllerName = controllerName;
            this.axisCount = axisCount;
            this.buttonCount = buttonCount;
        }
    }

}

namespace Rewired {

    using Rewired.Data.Mapping;

    /// <summary>
    /// A hardware map as handed to a platform input manager.
    /// </summary>
    public class HardwareJoystickMap_InputManager {

        /// <summary>
        /// Unknown controllers keep their hats' directions from this button index on, eight to a
        /// hat and two hats at most.
        /// </summary>
        public const int UnknownControllerHatButtonStart = 128;

        public HardwareMapIdentifier hardwareMapIdentifier;
        public string controllerName;
        public bool isUnknownController;
        public bool useSystemName;
        public int axisCount;
        public int buttonCount;
        public HardwareJoystickMap.Platform map;

        public HardwareControllerMap_Game ToGameHardwareControllerMap() {
            return new HardwareControllerMap_Game(controllerName, axisCount, buttonCount);
        }

        /// <summary>
        /// The generic map of a controller no map knows: every axis and button as it is, and, when
        /// it has hats, the first two hats as eight buttons each after the first 128 buttons.
        /// </summary>
        public static HardwareJoystickMap_InputManager CreateUnknown(BridgedControllerHWInfo info) {
            int hats = Math.Min(info.hardwareHatCount, 2);
            int plainButtons = hats > 0 ? UnknownControllerHatButtonStart : info.hardwareButtonCount;

            var map = new HardwareJoystickMap_InputManager();
            map.controllerName = "Unknown Controller";
            map.isUnknownController = true;
            map.useSystemName = true;
            map.axisCount = info.hardwareAxisCount;
            map.buttonCount = plainButtons + hats * 8;

            if(info.inputManagerSource == InputSource.Linux) {
                var linux = new HardwareJoystickMap.Platform_Linux_Base();
                linux.Axes_orig = new HardwareJoystickMap.Platform_Linux_Base.Axis[map.axisCount];
                for(int i = 0; i < map.axisCount; i++) {
                    linux.Axes_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Axis, sourceAxis = i };
                }
                linux.Buttons_orig = UnknownButtons(plainButtons, hats,
                    i => new HardwareJoystickMap.Platform_Linux_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i },
                    (hat, direction) => new HardwareJoystickMap.Platform_Linux_Base.Button {
                        sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = hat, sourceHatDirection = direction, sourceHatType = HatType.EightWay
                    });
                map.map = linux;
            } else if(info.inputManagerSource == InputSource.OSX) {
                // One stick: axes 0 and 1 are its X and Y, the others its other axes in order.
                var osx = new HardwareJoystickMap.Platform_OSX_Base();
                osx.Axes_orig = new HardwareJoystickMap.Platform_OSX_Base.Axis[map.axisCount];
                for(int i = 0; i < map.axisCount; i++) {
                    osx.Axes_orig[i] = new HardwareJoystickMap.Platform_OSX_Base.Axis {
                        sourceType = HardwareElementSourceTypeWithHat.Axis,
                        sourceAxis = i == 0 ? Platforms.OSXAxis.X : i == 1 ? Platforms.OSXAxis.Y : Platforms.OSXAxis.Other,
                        sourceOtherAxis = i - 2
                    };
                }
                osx.Buttons_orig = UnknownButtons(plainButtons, hats,
                    i => new HardwareJoystickMap.Platform_OSX_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i },
                    (hat, direction) => new HardwareJoystickMap.Platform_OSX_Base.Button {
                        sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = hat, sourceHatDirection = direction, sourceHatType = HatType.EightWay
                    });
                map.map = osx;
            } else if(info.inputManagerSource == InputSource.HID) {
                // Read through one of the core's HID drivers: source types 0 button, 1 axis, 2 hat.
                var driver = new HardwareJoystickMap.Platform_InternalDriver_Base();
                driver.Axes_orig = new HardwareJoystickMap.Platform_InternalDriver_Base.Axis[map.axisCount];
                for(int i = 0; i < map.axisCount; i++) {
                    driver.Axes_orig[i] = new HardwareJoystickMap.Platform_InternalDriver_Base.Axis { sourceType = 1, sourceAxis = i };
                }
                driver.Buttons_orig = UnknownButtons(plainButtons, hats,
                    i => new HardwareJoystickMap.Platform_InternalDriver_Base.Button { sourceType = 0, sourceButton = i },
                    (hat, direction) => new HardwareJoystickMap.Platform_InternalDriver_Base.Button {
                        sourceType = 2, sourceHat = hat, sourceHatDirection = direction, sourceHatType = HatType.EightWay
                    });
                map.map = driver;
            }
            return map;
        }

        /// <summary>
        /// The buttons of a generic map: the plain buttons in order, then eight per hat, one per
        /// direction clockwise from up.
        /// </summary>
        private static T[] UnknownButtons<T>(int plainButtons, int hats, Func<int, T> button, Func<int, HatDirection, T> hatButton) {
            var buttons = new T[plainButtons + hats * 8];
            for(int i = 0; i < plainButtons; i++) buttons[i] = button(i);
            for(int i = 0; i < hats * 8; i++) buttons[plainButtons + i] = hatButton(i / 8, (HatDirection)(i % 8));
            return buttons;
        }
    }
}
