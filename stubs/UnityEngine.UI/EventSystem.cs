// Stand-in for the engine's UnityEngine.EventSystems (the engine is not in the repository): the
// EventSystem that keeps the selected object, moves the selection with the arrow keys and submits
// it with Return (as the standalone input module does), the pointer's hover, press and click as
// the input module sends them, and the event data and handler interfaces the UI and game use.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {

    public abstract class UIBehaviour : MonoBehaviour {

        protected internal virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public enum MoveDirection {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4,
    }

    public class BaseEventData {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public bool used { get; private set; }

        public void Use() { used = true; }

        public GameObject selectedObject {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if(m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData {
        public enum InputButton {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>
    /// Sends an event to the handlers on an object, as the engine does: to each component that
    /// implements the handler and is active and enabled.
    /// </summary>
    internal static class ExecuteEvents {

        public static bool Execute<T>(GameObject target, Action<T> call) where T : IEventSystemHandler {
            if(target == null || !target.activeInHierarchy) return false;
            bool handled = false;
            foreach(T handler in target.GetComponents<T>()) {
                var behaviour = handler as Behaviour;
                if(behaviour != null && !behaviour.isActiveAndEnabled) continue;
                handled = true;
                try {
                    call(handler);
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
            return handled;
        }

        /// <summary>
        /// The object, or its nearest parent, that handles the event.
        /// </summary>
        public static GameObject GetEventHandler<T>(GameObject target) where T : IEventSystemHandler {
            for(Transform t = target != null ? target.transform : null; t != null; t = t.parent) {
                foreach(T handler in t.gameObject.GetComponents<T>()) {
                    var behaviour = handler as Behaviour;
                    if(behaviour == null || behaviour.isActiveAndEnabled) return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject target, Action<T> call) where T : IEventSystemHandler {
            GameObject handler = GetEventHandler<T>(target);
            Execute(handler, call);
            return handler;
        }
    }

    /// <summary>
    /// Keeps the selected object. Each frame, while sendNavigationEvents is on, it gives the selected
    /// object its update (an input field being edited takes the keys), then moves the selection with
    /// the arrow keys or submits it with Return. The host's pointer (UIHost) goes through it too.
    /// </summary>
    public class EventSystem : UIBehaviour {

        // The engine's key codes; KeyCode names them once the engine stand-in's Input has them.
        internal const KeyCode Return = KeyCode.Return, KeypadEnter = KeyCode.KeypadEnter;
        private const KeyCode UpArrow = KeyCode.UpArrow, DownArrow = KeyCode.DownArrow, RightArrow = KeyCode.RightArrow, LeftArrow = KeyCode.LeftArrow;

        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] private bool m_sendNavigationEvents = true;
        private GameObject m_CurrentSelected;
        private GameObject m_PointerEnter;
        private bool m_SelectionGuard;

        /// <summary>
        /// The last event system enabled.
        /// </summary>
        public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; } }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        internal bool alreadySelecting { get { return m_SelectionGuard; } }

        protected virtual void OnEnable() {
            s_Systems.Remove(this);
            s_Systems.Add(this);
        }

        protected virtual void OnDisable() {
            s_Systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected) {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Deselects the selected object (OnDeselect), then selects this one (OnSelect).
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if(m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try {
                if(selected == m_CurrentSelected) return;
                ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
                m_CurrentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            } finally {
                m_SelectionGuard = false;
            }
        }

        /// <summary>
        /// True while the pointer is over a UI object (the host's pointer enters what it clicks).
        /// </summary>
        public bool IsPointerOverGameObject() {
            return m_PointerEnter != null && m_PointerEnter.activeInHierarchy;
        }

        protected virtual void Update() {
            if(current != this) return;
            GameObject selected = m_CurrentSelected;
            if(selected == null) return;
            var data = new BaseEventData(this);
            ExecuteEvents.Execute<IUpdateSelectedHandler>(selected, h => h.OnUpdateSelected(data));
            if(data.used || !sendNavigationEvents) return;
            MoveDirection direction = Input.GetKeyDown(LeftArrow) ? MoveDirection.Left
                : Input.GetKeyDown(RightArrow) ? MoveDirection.Right
                : Input.GetKeyDown(UpArrow) ? MoveDirection.Up
                : Input.GetKeyDown(DownArrow) ? MoveDirection.Down
                : MoveDirection.None;
            if(direction != MoveDirection.None) {
                var move = new AxisEventData(this) { moveDir = direction };
                ExecuteEvents.Execute<IMoveHandler>(selected, h => h.OnMove(move));
            } else if(Input.GetKeyDown(Return) || Input.GetKeyDown(KeypadEnter)) {
                ExecuteEvents.Execute<ISubmitHandler>(selected, h => h.OnSubmit(data));
            }
        }

        #region Pointer

        /// <summary>
        /// Moves the pointer onto target (or off the UI, with null): OnPointerExit for the objects it
        /// leaves, OnPointerEnter for those it enters, up to their common parent, as the engine does.
        /// </summary>
        internal void MovePointer(GameObject target, PointerEventData data) {
            if(target == m_PointerEnter) return;
            Transform common = null;
            for(Transform t = target != null ? target.transform : null; t != null && common == null; t = t.parent) {
                if(m_PointerEnter != null && m_PointerEnter.transform.IsChildOf(t)) common = t;
            }
            for(Transform t = m_PointerEnter != null ? m_PointerEnter.transform : null; t != null && t != common; t = t.parent) {
                ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            }
            m_PointerEnter = target;
            for(Transform t = target != null ? target.transform : null; t != null && t != common; t = t.parent) {
                ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
        }

        /// <summary>
        /// A left click on target: the pointer enters it, the press deselects what the press does not
        /// select and goes to the nearest handler of presses (a Selectable selects itself), then the
        /// click goes to the nearest handler of clicks.
        /// </summary>
        internal void Click(GameObject target) {
            var data = new PointerEventData(this) { button = PointerEventData.InputButton.Left };
            MovePointer(target, data);
            if(ExecuteEvents.GetEventHandler<ISelectHandler>(target) != m_CurrentSelected) SetSelectedGameObject(null, data);
            GameObject clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            // The release clicks what the press would have clicked, if the press left it so.
            if(clicked != null && clicked == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target)) {
                ExecuteEvents.Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(data));
            }
        }

        #endregion
    }
}
