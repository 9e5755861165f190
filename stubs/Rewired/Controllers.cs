// Stand-in for the input library core (Rewired), which is not in the repository: the controllers
// the game reads, filled from the platform plug-in each frame.
using System;
using System.Collections.Generic;
using Rewired.Interfaces;
using UnityEngine;

namespace Rewired {

    public abstract class Controller {

        public readonly int id;
        public readonly ControllerType type;
        public string name;

        protected Controller(int id, ControllerType type, string name) {
            this.id = id;
            this.type = type;
            this.name = name;
        }

        /// <summary>
        /// The templates (such as a gamepad's) whose elements this controller's elements stand for.
        /// </summary>
        public IList<IControllerTemplate> Templates { get { return templates.AsReadOnly(); } }

        public int templateCount { get { return templates.Count; } }

        internal readonly List<IControllerTemplate> templates = new List<IControllerTemplate>();

        /// <summary>
        /// Extra, device-specific features of a controller.
        /// </summary>
        public abstract class Extension {
        }
    }

    public class Keyboard : Controller {

        public Keyboard() : base(0, ControllerType.Keyboard, "Keyboard") {
        }

        public bool GetKeyDown(KeyCode key) {
            return Input.GetKeyDown(key);
        }
    }

    /// <summary>
    /// A joystick a platform plug-in reported. Its values are those the plug-in filled in this
    /// frame through its data-update delegate.
    /// </summary>
    public class Joystick : Controller {

        internal readonly IInputManagerJoystickPublic source;
        internal readonly ControllerDataUpdater data;
        private readonly UnknownControllerHat[] _unknownHats;

        public readonly Guid hardwareTypeGuid;
        public readonly bool supportsVibration;
        public readonly int vibrationMotorCount;

        internal Joystick(BridgedController controller)
            : base(controller.sourceJoystick.rewiredId, ControllerType.Joystick, controller.sourceJoystick.name) {
            source = controller.sourceJoystick;
            data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
            _unknownHats = controller.unknownControllerHats;
            hardwareTypeGuid = controller.controllerTypeGuid;
            supportsVibration = controller.hw_supportsVibration;
            vibrationMotorCount = controller.hw_localVibrationMotorCount;
        }

        public int axisCount { get { return data.axisCount; } }

        public int buttonCount { get { return data.buttonCount; } }

        public int hatCount { get { return _unknownHats != null ? _unknownHats.Length : 0; } }

        public float GetAxis(int index) {
            return index >= 0 && index < data.axisCount ? data.axisValues[index] : 0f;
        }

        internal bool[] previousButtons = new bool[0];

        public bool GetButton(int index) {
            return index >= 0 && index < data.buttonCount && data.buttonValues[index];
        }

        internal bool GetButtonPrevious(int index) {
            return index >= 0 && index < previousButtons.Length && previousButtons[index];
        }

        /// <summary>
        /// The pressed direction of an unknown controller's hat, 0 (up) to 7 clockwise, or -1.
        /// </summary>
        public int GetHatDirection(int hat) {
            if(hat < 0 || hat >= hatCount) return -1;
            int[] buttons = _unknownHats[hat].buttons.buttonIds;
            for(int i = 0; i < buttons.Length; i++) {
                if(GetButton(buttons[i])) return i;
            }
            return -1;
        }

        /// <summary>
        /// Whether a button is pressed or an axis pushed beyond the threshold now.
        /// </summary>
        internal bool IsActive(float axisThreshold) {
            for(int i = 0; i < data.buttonCount; i++) if(data.buttonValues[i]) return true;
            if(_restingAxes == null) _restingAxes = (float[])data.axisValues.Clone();
            for(int i = 0; i < data.axisCount; i++) if(Math.Abs(data.axisValues[i] - _restingAxes[i]) > axisThreshold) return true;
            return false;
        }

        /// <summary>
        /// The axes' values when the controller was first filled: an axis counts as pushed once it
        /// has left its own rest (a 0-255 trigger rests at -1, a stick at 0).
        /// </summary>
        private float[] _restingAxes;

        public void SetVibration(int motorIndex, float motorLevel) {
            source.SetVibration(motorLevel, motorIndex);
        }

        public void StopVibration() {
            source.StopVibration();
        }
    }

    /// <summary>
    /// A controller template: standard elements (such as a gamepad's buttons) that the elements of
    /// the controllers it fits stand for.
    /// </summary>
    public interface IControllerTemplate {
        /// <summary>Fills the template elements the bound element stands for; returns how many.</summary>
        int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results);
    }

    /// <summary>
    /// The gamepad template the core gives every joystick: it reads each joystick through the
    /// game's one joystick map, so each mapped axis and button stands for one gamepad element.
    /// </summary>
    internal sealed class GamepadTemplate : IControllerTemplate {

        // Template element ids as GameInputManager.ControllerDesign.ElementIdentifierIdToGlyph lists
        // them, by joystick button and axis, chosen so each glyph agrees with the hint the game shows
        // for the same action: Jump and Confirm (button 0) the bottom row, Back (1), Delete (3), the
        // tabs (6, 7) the shoulders, the pages (8, 9) the d-pad, Pause (11) the start button;
        // axes 0 and 1 the left stick, 3 and 4 the right. -1 is an element the gamepad lacks.
        private static readonly int[] ButtonElementIds = { 4, 5, 7, 8, 11, 13, 10, 12, 22, 20, 14, 15 };
        private static readonly int[] AxisElementIds = { 0, 1, -1, 2, 3 };

        public int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results) {
            results.Clear();
            int[] ids = elementMap.elementType == ControllerElementType.Axis ? AxisElementIds : ButtonElementIds;
            int index = elementMap.elementIdentifierId;
            if(index < 0 || index >= ids.Length || ids[index] < 0) return 0;
            results.Add(new ControllerTemplateElementTarget { element = new ControllerTemplateElement { id = ids[index] } });
            return results.Count;
        }
    }

    public class ControllerTemplateElement {
        public int id;
        public string name;
    }

    public class ControllerTemplateElementTarget {
        public ControllerTemplateElement element;
    }

    public class ControllerPollingInfo {
        public bool success;
        public ControllerType controllerType;
        public int controllerId;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public string elementIdentifierName;
        public KeyCode keyboardKey;
        public Pole axisPole;
    }

    public class ControllerStatusChangedEventArgs : EventArgs {
        public readonly string name;
        public readonly int controllerId;
        public readonly ControllerType controllerType;

        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }

    public static partial class ReInput {

        public class ControllerHelper {

            private readonly Keyboard _keyboard = new Keyboard();
            private readonly Mouse _mouse = new Mouse();

            public Mouse Mouse {
                get { return _mouse; }
            }
            internal readonly List<Joystick> joysticks = new List<Joystick>();

            public Keyboard Keyboard {
                get { return _keyboard; }
            }

            public IList<Joystick> Joysticks {
                get { return joysticks.AsReadOnly(); }
            }

            public int joystickCount {
                get { return joysticks.Count; }
            }

            public Joystick GetJoystick(int joystickId) {
                for(int i = 0; i < joysticks.Count; i++) {
                    if(joysticks[i].id == joystickId) return joysticks[i];
                }
                return null;
            }
        }
    }
}
