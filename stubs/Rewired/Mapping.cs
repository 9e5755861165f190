// Stand-in for the input library core (Rewired), which is not in the repository: the game's side
// of the library. Actions and the default maps come from the game's input data (a JSON file the
// InputManager is given); a map binds a controller's elements (keys, mouse axes and buttons,
// joystick axes and buttons) to actions.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Rewired {

    public enum InputActionType {
        Axis = 0,
        Button = 1,
    }

    public enum ControllerElementType {
        Axis = 0,
        Button = 1,
    }

    public class InputAction {
        public int id;
        public string name;
        public InputActionType type;
        public string descriptiveName;
        public string positiveDescriptiveName;
        public string negativeDescriptiveName;
        public bool userAssignable = true;
    }

    /// <summary>
    /// One binding of a controller element to an action. A button (or key) bound to an axis action
    /// pushes it one way (axisContribution); an axis element can be bound whole or by one half.
    /// </summary>
    public class ActionElementMap {
        [JsonIgnore] public ControllerMap controllerMap { get; internal set; }
        public int id;
        public int actionId;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public Pole axisContribution;
        public AxisRange axisRange;
        public bool invert;
        public KeyCode keyCode;

        [JsonIgnore]
        public string elementIdentifierName {
            get { return controllerMap != null ? ControllerMap.ElementName(controllerMap.controllerType, elementType, elementIdentifierId, keyCode) : string.Empty; }
        }

        /// <summary>
        /// Whether this binding belongs in a field for that part of its action: a button in the
        /// half it pushes towards, an axis in the part of it that is bound.
        /// </summary>
        public bool ShowInField(AxisRange fieldRange) {
            if(elementType == ControllerElementType.Button) {
                if(fieldRange == AxisRange.Full) return false;
                return (axisContribution == Pole.Positive) == (fieldRange == AxisRange.Positive);
            }
            return axisRange == fieldRange;
        }

        internal ActionElementMap Copy() {
            return (ActionElementMap)MemberwiseClone();
        }
    }

    /// <summary>
    /// The bindings of one controller for one player.
    /// </summary>
    public class ControllerMap {
        private static int s_NextId;

        private readonly List<ActionElementMap> _maps = new List<ActionElementMap>();
        private int _nextElementMapId;

        public readonly int id = s_NextId++;
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; internal set; }
        public string categoryName = "Default";
        public string layoutName = "Default";
        public bool enabled = true;

        internal ControllerMap(ControllerType type, int controllerId) {
            controllerType = type;
            this.controllerId = controllerId;
        }

        internal static ControllerMap Create(ControllerType type, int controllerId) {
            switch(type) {
                case ControllerType.Keyboard: return new KeyboardMap(controllerId);
                case ControllerType.Mouse: return new MouseMap(controllerId);
                default: return new JoystickMap(controllerId);
            }
        }

        public IList<ActionElementMap> AllMaps { get { return _maps.AsReadOnly(); } }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) {
            foreach(ActionElementMap map in _maps.ToArray()) {
                if(map.actionId == actionId) yield return map;
            }
        }

        public ActionElementMap GetElementMap(int elementMapId) {
            foreach(ActionElementMap map in _maps) {
                if(map.id == elementMapId) return map;
            }
            return null;
        }

        internal ActionElementMap Add(ActionElementMap map) {
            map.id = _nextElementMapId++;
            map.controllerMap = this;
            _maps.Add(map);
            return map;
        }

        internal bool Remove(ActionElementMap map) {
            return _maps.Remove(map);
        }

        public string ToJsonString() {
            return JsonConvert.SerializeObject(new MapData { controllerType = controllerType, categoryName = categoryName, layoutName = layoutName, elementMaps = _maps });
        }

        /// <summary>
        /// A map read from ToJsonString's form; null if the text is not a map of that type.
        /// </summary>
        internal static ControllerMap FromJson(ControllerType type, int controllerId, string json) {
            MapData data;
            try {
                data = JsonConvert.DeserializeObject<MapData>(json);
            } catch(JsonException) {
                return null;
            }
            if(data == null || data.elementMaps == null || data.controllerType != type) return null;
            ControllerMap map = Create(type, controllerId);
            map.categoryName = data.categoryName ?? "Default";
            map.layoutName = data.layoutName ?? "Default";
            foreach(ActionElementMap element in data.elementMaps) {
                if(ReInput.mapping.GetAction(element.actionId) != null) map.Add(element);
            }
            return map;
        }

        internal ControllerMap Copy(int newControllerId) {
            ControllerMap copy = Create(controllerType, newControllerId);
            copy.categoryName = categoryName;
            copy.layoutName = layoutName;
            foreach(ActionElementMap element in _maps) copy.Add(element.Copy());
            return copy;
        }

        private class MapData {
            public ControllerType controllerType;
            public string categoryName;
            public string layoutName;
            public List<ActionElementMap> elementMaps;
        }

        internal static readonly string[] MouseElementNames = { "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button", "Mouse Button 3" };

        /// <summary>
        /// The name an element is shown by: the key's name, the mouse element's name, or the
        /// joystick's axis or button number.
        /// </summary>
        internal static string ElementName(ControllerType type, ControllerElementType elementType, int elementId, KeyCode keyCode) {
            switch(type) {
                case ControllerType.Keyboard:
                    return KeyName(keyCode);
                case ControllerType.Mouse:
                    return elementId >= 0 && elementId < MouseElementNames.Length ? MouseElementNames[elementId] : "Mouse " + elementId;
                default:
                    if(elementType == ControllerElementType.Axis) return "Axis " + elementId;
                    if(elementId >= HardwareJoystickMap_InputManager.UnknownControllerHatButtonStart) {
                        int hatIndex = elementId - HardwareJoystickMap_InputManager.UnknownControllerHatButtonStart;
                        return "Hat " + hatIndex / 8 + " " + (Data.Mapping.HatDirection)(hatIndex % 8);
                    }
                    return "Button " + elementId;
            }
        }

        internal static string KeyName(KeyCode key) {
            string name = key.ToString();
            if(name.StartsWith("Alpha", StringComparison.Ordinal)) return name.Substring(5);
            var text = new System.Text.StringBuilder();
            for(int i = 0; i < name.Length; i++) {
                if(i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) text.Append(' ');
                text.Append(name[i]);
            }
            return text.ToString();
        }
    }

    public sealed class KeyboardMap : ControllerMap {
        internal KeyboardMap(int controllerId) : base(ControllerType.Keyboard, controllerId) { }
    }

    public sealed class MouseMap : ControllerMap {
        internal MouseMap(int controllerId) : base(ControllerType.Mouse, controllerId) { }
    }

    public sealed class JoystickMap : ControllerMap {
        internal JoystickMap(int controllerId) : base(ControllerType.Joystick, controllerId) { }
    }

    /// <summary>
    /// The game's input data: its actions and a default map for each kind of controller.
    /// </summary>
    public class UserData {
        public List<InputAction> actions = new List<InputAction>();
        public List<DefaultBinding> keyboard = new List<DefaultBinding>();
        public List<DefaultBinding> mouse = new List<DefaultBinding>();
        public List<DefaultBinding> joystick = new List<DefaultBinding>();

        /// <summary>
        /// A binding by action name: a key, a mouse element or a joystick axis or button.
        /// </summary>
        public class DefaultBinding {
            public string action;
            public KeyCode key;
            public string axis;
            public int element = -1;
            public Pole pole;
            public AxisRange range;
            public bool invert;
        }

        internal ControllerMap CreateDefaultMap(ControllerType type, int controllerId) {
            ControllerMap map = ControllerMap.Create(type, controllerId);
            List<DefaultBinding> bindings = type == ControllerType.Keyboard ? keyboard : type == ControllerType.Mouse ? mouse : joystick;
            foreach(DefaultBinding binding in bindings) {
                InputAction action = ReInput.mapping.GetAction(binding.action);
                if(action == null) continue;
                var element = new ActionElementMap { actionId = action.id, axisContribution = binding.pole, axisRange = binding.range, invert = binding.invert };
                if(type == ControllerType.Keyboard) {
                    element.elementType = ControllerElementType.Button;
                    element.keyCode = binding.key;
                    element.elementIdentifierId = (int)binding.key;
                } else {
                    bool isAxis = type == ControllerType.Mouse ? binding.element <= 2 : binding.axis != null;
                    element.elementType = isAxis ? ControllerElementType.Axis : ControllerElementType.Button;
                    element.elementIdentifierId = type == ControllerType.Joystick && isAxis ? int.Parse(binding.axis) : binding.element;
                }
                map.Add(element);
            }
            return map;
        }
    }

    public static partial class ReInput {

        private static readonly MappingHelper _mapping = new MappingHelper();
        private static UserData _userData = new UserData();

        public static MappingHelper mapping { get { return _mapping; } }

        internal static UserData userData { get { return _userData; } }

        /// <summary>
        /// Reads the game's input data (JSON); done by the InputManager before anything else.
        /// </summary>
        internal static void LoadUserData(string json) {
            _userData = string.IsNullOrEmpty(json) ? new UserData() : JsonConvert.DeserializeObject<UserData>(json);
            for(int i = 0; i < _userData.actions.Count; i++) _userData.actions[i].id = i;
        }

        public class MappingHelper {

            public IList<InputAction> Actions { get { return _userData.actions.AsReadOnly(); } }

            public InputAction GetAction(string name) {
                foreach(InputAction action in _userData.actions) {
                    if(action.name == name) return action;
                }
                return null;
            }

            public InputAction GetAction(int actionId) {
                return actionId >= 0 && actionId < _userData.actions.Count ? _userData.actions[actionId] : null;
            }
        }
    }
}
