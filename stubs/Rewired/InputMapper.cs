// Stand-in for the input library core (Rewired), which is not in the repository: the InputMapper,
// which listens for the next key, button or axis on a controller and binds it to an action in a
// map, replacing a given binding.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {

    public class InputMapper {

        private static readonly List<InputMapper> s_Listening = new List<InputMapper>();

        private Context _context;
        private float _startTime;

        public readonly Options options = new Options();

        public Status status { get; private set; }

        public float timeRemaining {
            get { return status == Status.Listening ? Mathf.Max(0f, options.timeout - (Time.unscaledTime - _startTime)) : 0f; }
        }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;

        public bool Start(Context mappingContext) {
            if(mappingContext == null || mappingContext.controllerMap == null || ReInput.mapping.GetAction(mappingContext.actionId) == null) return false;
            _context = mappingContext;
            _startTime = Time.unscaledTime;
            status = Status.Listening;
            if(!s_Listening.Contains(this)) s_Listening.Add(this);
            return true;
        }

        public void Stop() {
            if(status != Status.Listening) return;
            status = Status.Idle;
            s_Listening.Remove(this);
            if(StoppedEvent != null) StoppedEvent(new StoppedEventData());
        }

        public void RemoveAllEventListeners() {
            InputMappedEvent = null;
            StoppedEvent = null;
        }

        /// <summary>
        /// One frame of listening for every mapper that listens; run by the InputManager.
        /// </summary>
        internal static void UpdateAll() {
            foreach(InputMapper mapper in s_Listening.ToArray()) mapper.Update();
        }

        private void Update() {
            if(options.timeout > 0f && timeRemaining <= 0f) {
                Stop();
                return;
            }
            ControllerPollingInfo info = Poll(_context.controllerMap);
            if(info == null) return;
            if(options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info)) return;
            Assign(info);
            if(InputMappedEvent != null) InputMappedEvent(new InputMappedEventData());
            Stop();
        }

        /// <summary>
        /// The first element of the map's controller used this frame: a key going down, a joystick
        /// button going down, or an axis pushed past 0.7.
        /// </summary>
        private ControllerPollingInfo Poll(ControllerMap map) {
            if(map.controllerType == ControllerType.Keyboard) {
                foreach(KeyCode key in Enum.GetValues(typeof(KeyCode))) {
                    if(key == KeyCode.None || key >= KeyCode.Mouse0 || !Input.GetKeyDown(key)) continue;
                    return new ControllerPollingInfo { success = true, controllerType = ControllerType.Keyboard, elementType = ControllerElementType.Button, elementIdentifierId = (int)key, keyboardKey = key, elementIdentifierName = ControllerMap.KeyName(key), axisPole = Pole.Positive };
                }
                return null;
            }
            Joystick joystick = ReInput.controllers.GetJoystick(map.controllerId);
            if(joystick == null) return null;
            for(int i = 0; i < joystick.buttonCount; i++) {
                if(joystick.GetButton(i) && !joystick.GetButtonPrevious(i)) {
                    return new ControllerPollingInfo { success = true, controllerType = ControllerType.Joystick, controllerId = joystick.id, elementType = ControllerElementType.Button, elementIdentifierId = i, elementIdentifierName = ControllerMap.ElementName(ControllerType.Joystick, ControllerElementType.Button, i, KeyCode.None), axisPole = Pole.Positive };
                }
            }
            for(int i = 0; i < joystick.axisCount; i++) {
                float value = joystick.GetAxis(i);
                if(Mathf.Abs(value) < 0.7f || value <= -0.999f) continue;
                return new ControllerPollingInfo { success = true, controllerType = ControllerType.Joystick, controllerId = joystick.id, elementType = ControllerElementType.Axis, elementIdentifierId = i, elementIdentifierName = ControllerMap.ElementName(ControllerType.Joystick, ControllerElementType.Axis, i, KeyCode.None), axisPole = value > 0f ? Pole.Positive : Pole.Negative };
            }
            return null;
        }

        /// <summary>
        /// Binds the element to the action in the map, in place of the binding to replace; with
        /// checkForConflicts, other bindings of that element in the map are removed.
        /// </summary>
        private ActionElementMap Assign(ControllerPollingInfo info) {
            ControllerMap map = _context.controllerMap;
            var element = new ActionElementMap {
                actionId = _context.actionId,
                elementType = info.elementType,
                elementIdentifierId = info.elementIdentifierId,
                keyCode = info.keyboardKey,
            };
            bool axisAction = ReInput.mapping.GetAction(_context.actionId).type == InputActionType.Axis;
            if(info.elementType == ControllerElementType.Button) {
                element.axisContribution = _context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            } else {
                // An axis bound to a half: the half it was pushed, turned to the half asked for.
                element.axisRange = _context.actionRange == AxisRange.Full || !axisAction ? AxisRange.Full : info.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
                element.invert = _context.actionRange == AxisRange.Negative && info.axisPole == Pole.Positive || _context.actionRange == AxisRange.Positive && info.axisPole == Pole.Negative;
            }
            if(_context.actionElementMapToReplace != null) map.Remove(_context.actionElementMapToReplace);
            // With checkForConflicts this stub silently removes the element's other bindings in
            // the same map before adding the new one; Rewired instead raises a conflict event that
            // decides what happens to them.
            if(options.checkForConflicts) {
                foreach(ActionElementMap other in new List<ActionElementMap>(map.AllMaps)) {
                    if(other.elementType == element.elementType && other.elementIdentifierId == element.elementIdentifierId) map.Remove(other);
                }
            }
            return map.Add(element);
        }

        public enum Status {
            Idle = 0,
            Listening = 1,
        }

        public class Options {
            public float timeout = 5f;
            /// <summary>
            /// This stub never reads ignoreMouseXAxis or ignoreMouseYAxis, and Poll treats every
            /// map that is not a keyboard map as a joystick's, so mouse elements are never listened
            /// for; Rewired's InputMapper can map mouse elements and honours both options.
            /// </summary>
            public bool ignoreMouseXAxis;
            public bool ignoreMouseYAxis;
            public bool checkForConflicts;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback;
        }

        public class Context {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        /// <summary>
        /// Both event data classes are empty in this stub; Rewired's carry the mapper, and the
        /// mapped one also carries the new binding.
        /// </summary>
        public class InputMappedEventData {
            internal InputMappedEventData() { }
        }

        public class StoppedEventData {
            internal StoppedEventData() { }
        }
    }
}
