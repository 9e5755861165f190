// Stand-in for the input library core (Rewired), which is not in the repository: players. A
// player owns the keyboard, the mouse and every joystick, with a map for each; an action's value is
// the strongest of what its bound elements give this frame, and "down" and "up" compare it with
// the frame before.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {

    public class Mouse : Controller {
        private Vector3 _lastPosition;
        private bool _hasPosition;

        internal float deltaX;
        internal float deltaY;

        public Mouse() : base(0, ControllerType.Mouse, "Mouse") {
        }

        /// <summary>Pointer movement since the last frame, a tenth of a unit per pixel.</summary>
        internal void Update() {
            Vector3 position = Input.mousePosition;
            deltaX = _hasPosition ? (position.x - _lastPosition.x) * 0.1f : 0f;
            deltaY = _hasPosition ? (position.y - _lastPosition.y) * 0.1f : 0f;
            _lastPosition = position;
            _hasPosition = true;
        }

        internal float GetAxis(int index) {
            switch(index) {
                case 0: return deltaX;
                case 1: return deltaY;
                case 2: return Input.mouseScrollDelta.y;
                default: return 0f;
            }
        }

        internal bool GetButton(int elementId) {
            return elementId >= 3 && Input.GetMouseButton(elementId - 3);
        }
    }

    public class PlayerSaveData {
        public KeyboardMapSaveData[] keyboardMapSaveData;
        public JoystickMapSaveData[] joystickMapSaveData;
    }

    public class KeyboardMapSaveData {
        public KeyboardMap map;
    }

    public class JoystickMapSaveData {
        public JoystickMap map;
    }

    public class Player {

        private const float JoystickDeadZone = 0.2f;
        private const float ButtonThreshold = 0.5f;

        private readonly ControllerHelper _controllers;
        private float[] _values = new float[0];
        private float[] _rawValues = new float[0];
        private bool[] _pressed = new bool[0];
        private bool[] _previous = new bool[0];
        private ControllerType?[] _sources = new ControllerType?[0];
        private float _vibrationEnd = -1f;

        public readonly int id;
        public readonly string name;

        internal Player(int id, string name) {
            this.id = id;
            this.name = name;
            _controllers = new ControllerHelper(this);
        }

        public ControllerHelper controllers { get { return _controllers; } }

        private int ActionIndex(string actionName) {
            InputAction action = ReInput.mapping.GetAction(actionName);
            if(action == null) {
                UnityEngine.Debug.LogError("Rewired: the action \"" + actionName + "\" does not exist.");
                return -1;
            }
            return action.id < _values.Length ? action.id : -1;
        }

        public float GetAxis(string actionName) { int i = ActionIndex(actionName); return i >= 0 ? _values[i] : 0f; }

        public float GetAxisRaw(string actionName) { int i = ActionIndex(actionName); return i >= 0 ? _rawValues[i] : 0f; }

        public bool GetButton(string actionName) { int i = ActionIndex(actionName); return i >= 0 && _pressed[i]; }

        public bool GetButtonDown(string actionName) { int i = ActionIndex(actionName); return i >= 0 && _pressed[i] && !_previous[i]; }

        public bool GetButtonUp(string actionName) { int i = ActionIndex(actionName); return i >= 0 && !_pressed[i] && _previous[i]; }

        /// <summary>
        /// Whether this frame's value of the action came from a controller of that type.
        /// </summary>
        public bool IsCurrentInputSource(string actionName, ControllerType controllerType) {
            int i = ActionIndex(actionName);
            return i >= 0 && _sources[i] == controllerType;
        }

        /// <summary>
        /// Vibrates the player's joysticks; a duration above zero stops them after that long.
        /// </summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration) {
            foreach(Joystick joystick in _controllers.Joysticks) {
                if(joystick.supportsVibration && motorIndex < joystick.vibrationMotorCount) joystick.SetVibration(motorIndex, motorLevel);
            }
            _vibrationEnd = duration > 0f ? Time.unscaledTime + duration : -1f;
        }

        /// <summary>
        /// userAssignableMapsOnly is ignored and no mouse maps are saved here; Rewired's save data
        /// also holds mouse maps and input behaviours, and can leave out maps that are not user
        /// assignable.
        /// </summary>
        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly) {
            var keyboard = new List<KeyboardMapSaveData>();
            var joystick = new List<JoystickMapSaveData>();
            foreach(ControllerMap map in _controllers.maps.All) {
                if(map is KeyboardMap) keyboard.Add(new KeyboardMapSaveData { map = (KeyboardMap)map });
                else if(map is JoystickMap && _controllers.GetController(ControllerType.Joystick, map.controllerId) != null) joystick.Add(new JoystickMapSaveData { map = (JoystickMap)map });
            }
            return new PlayerSaveData { keyboardMapSaveData = keyboard.ToArray(), joystickMapSaveData = joystick.ToArray() };
        }

        /// <summary>
        /// Reads every action from the controllers' maps; run once a frame by the InputManager.
        /// </summary>
        internal void Update() {
            int count = ReInput.mapping.Actions.Count;
            if(_values.Length != count) {
                _values = new float[count];
                _rawValues = new float[count];
                _pressed = new bool[count];
                _previous = new bool[count];
                _sources = new ControllerType?[count];
            }
            Array.Copy(_pressed, _previous, count);
            for(int i = 0; i < count; i++) {
                _values[i] = 0f;
                _sources[i] = null;
            }
            foreach(ControllerMap map in _controllers.maps.All) {
                if(!map.enabled) continue;
                Controller controller = _controllers.GetController(map.controllerType, map.controllerId);
                if(controller == null) continue;
                foreach(ActionElementMap element in map.AllMaps) {
                    if(element.actionId >= count) continue;
                    float value = ElementValue(controller, element);
                    if(Mathf.Abs(value) > Mathf.Abs(_values[element.actionId])) {
                        _values[element.actionId] = value;
                        _sources[element.actionId] = controller.type;
                    }
                }
            }
            for(int i = 0; i < count; i++) {
                // Raw and processed values are the same in this stub, so GetAxis always equals
                // GetAxisRaw; Rewired's GetAxis applies the action's input behaviour, such as
                // sensitivity and gravity for digital axes, while GetAxisRaw does not.
                _rawValues[i] = _values[i];
                _pressed[i] = Mathf.Abs(_values[i]) >= ButtonThreshold;
            }
            if(_vibrationEnd >= 0f && Time.unscaledTime >= _vibrationEnd) {
                _vibrationEnd = -1f;
                foreach(Joystick joystick in _controllers.Joysticks) joystick.StopVibration();
            }
        }

        /// <summary>
        /// What one binding gives its action now, in -1..1 (mouse axes beyond).
        /// </summary>
        private static float ElementValue(Controller controller, ActionElementMap element) {
            float value;
            if(element.elementType == ControllerElementType.Button) {
                bool pressed;
                if(controller is Keyboard) pressed = Input.GetKey(element.keyCode);
                else if(controller is Mouse) pressed = ((Mouse)controller).GetButton(element.elementIdentifierId);
                else pressed = ((Joystick)controller).GetButton(element.elementIdentifierId);
                value = pressed ? (element.axisContribution == Pole.Positive ? 1f : -1f) : 0f;
            } else {
                if(controller is Mouse) value = ((Mouse)controller).GetAxis(element.elementIdentifierId);
                else if(controller is Joystick) {
                    value = ((Joystick)controller).GetAxis(element.elementIdentifierId);
                    if(Mathf.Abs(value) < JoystickDeadZone) value = 0f;
                } else value = 0f;
                if(element.invert) value = -value;
                if(element.axisRange == AxisRange.Positive) value = Mathf.Max(value, 0f);
                else if(element.axisRange == AxisRange.Negative) value = -Mathf.Min(value, 0f);
            }
            return value;
        }

        public class ControllerHelper {

            private readonly MapHelper _maps;
            private Controller _lastActive;
            private Controller _lastActiveJoystick;

            /// <summary>
            /// The player argument is unused: every player here sees the keyboard, the mouse and
            /// all joysticks, whereas Rewired gives a player only the controllers assigned to it.
            /// </summary>
            internal ControllerHelper(Player player) {
                _maps = new MapHelper();
            }

            public MapHelper maps { get { return _maps; } }

            public IList<Joystick> Joysticks { get { return ReInput.controllers.Joysticks; } }

            public Controller GetController(ControllerType type, int controllerId) {
                switch(type) {
                    case ControllerType.Keyboard: return ReInput.controllers.Keyboard;
                    case ControllerType.Mouse: return ReInput.controllers.Mouse;
                    case ControllerType.Joystick: return ReInput.controllers.GetJoystick(controllerId);
                    default: return null;
                }
            }

            private void SetLastActive(Controller controller) {
                _lastActive = controller;
                if(controller is Joystick) _lastActiveJoystick = controller;
            }

            /// <summary>
            /// The controller used last, by any of its elements; null before any is used.
            /// </summary>
            public Controller GetLastActiveController() {
                return _lastActive is Joystick && ReInput.controllers.GetJoystick(_lastActive.id) == null ? null : _lastActive;
            }

            public Controller GetLastActiveController(ControllerType type) {
                if(type == ControllerType.Joystick) return _lastActiveJoystick != null && ReInput.controllers.GetJoystick(_lastActiveJoystick.id) != null ? _lastActiveJoystick : null;
                return _lastActive != null && _lastActive.type == type ? _lastActive : null;
            }

            /// <summary>
            /// Marks a controller used this frame as the last active one: a key pressed, the mouse
            /// moved or clicked, a joystick's button pressed or axis pushed.
            /// </summary>
            internal void Poll() {
                if(Input.anyKeyDown && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1) && !Input.GetMouseButtonDown(2)) SetLastActive(ReInput.controllers.Keyboard);
                Mouse mouse = ReInput.controllers.Mouse;
                if(mouse.deltaX != 0f || mouse.deltaY != 0f || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) SetLastActive(mouse);
                foreach(Joystick joystick in Joysticks) {
                    if(joystick.IsActive(JoystickDeadZone * 2.5f)) SetLastActive(joystick);
                }
            }
        }

        public class MapHelper {

            private readonly List<ControllerMap> _maps = new List<ControllerMap>();

            internal IList<ControllerMap> All { get { return _maps.ToArray(); } }

            public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) {
                foreach(ControllerMap map in _maps) {
                    if(map.controllerType == controllerType && map.controllerId == controllerId && map.categoryName == categoryName && map.layoutName == layoutName) return map;
                }
                return null;
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps) {
                foreach(ControllerMap map in _maps.ToArray()) {
                    if(controller == null || map.controllerType != controller.type || map.controllerId != controller.id) continue;
                    if(skipDisabledMaps && !map.enabled) continue;
                    foreach(ActionElementMap element in map.ElementMapsWithAction(actionId)) yield return element;
                }
            }

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps) {
                foreach(ActionElementMap element in ElementMapsWithAction(controller, actionId, skipDisabledMaps)) return element;
                return null;
            }

            /// <summary>
            /// userAssignableOnly is ignored here, so every map of the type is cleared; in Rewired,
            /// passing true keeps maps that are not user assignable.
            /// </summary>
            public void ClearMaps(ControllerType controllerType, bool userAssignableOnly) {
                _maps.RemoveAll(map => map.controllerType == controllerType);
            }

            /// <summary>
            /// Adds a map saved with ControllerMap.ToJsonString; false if the text is not one.
            /// </summary>
            public bool AddMapFromJson(ControllerType controllerType, int controllerId, string json) {
                ControllerMap map = ControllerMap.FromJson(controllerType, controllerId, json);
                if(map == null) return false;
                _maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryName == map.categoryName && m.layoutName == map.layoutName);
                _maps.Add(map);
                return true;
            }

            /// <summary>
            /// The input data's default maps for every controller of that type.
            /// </summary>
            public void LoadDefaultMaps(ControllerType controllerType) {
                ClearMaps(controllerType, false);
                if(controllerType == ControllerType.Joystick) {
                    foreach(Joystick joystick in ReInput.controllers.Joysticks) AddDefaultMap(ControllerType.Joystick, joystick.id);
                } else {
                    AddDefaultMap(controllerType, 0);
                }
            }

            internal void AddDefaultMap(ControllerType controllerType, int controllerId) {
                if(GetMap(controllerType, controllerId, "Default", "Default") != null) return;
                _maps.Add(ReInput.userData.CreateDefaultMap(controllerType, controllerId));
            }

        }
    }

    public static partial class ReInput {

        private static readonly PlayerHelper _players = new PlayerHelper();

        public static PlayerHelper players { get { return _players; } }

        public class PlayerHelper {

            private readonly List<Player> _players = new List<Player>();

            public IList<Player> Players { get { return _players.AsReadOnly(); } }

            public Player GetPlayer(int playerId) {
                return playerId >= 0 && playerId < _players.Count ? _players[playerId] : null;
            }

            public Player GetPlayer(string name) {
                foreach(Player player in _players) {
                    if(player.name == name) return player;
                }
                return null;
            }

            /// <summary>
            /// The players of the input data (one, "Player0"), with their default maps.
            /// </summary>
            internal void Reset() {
                // Always exactly one player named Player0 in this stub, whatever the input data
                // defines, and no System player, which Rewired keeps besides the players it reads
                // from its input data.
                _players.Clear();
                var player = new Player(0, "Player0");
                _players.Add(player);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            }
        }
    }
}
