// Stand-in for the engine's UnityEngine.UI Button, Toggle and Slider (the engine is not in the
// repository). Their events fire as the engine fires them: a button's onClick on a click or a
// submit while it is active and interactable; a toggle's and a slider's onValueChanged when the
// value changes, but not through the ...WithoutNotify setters.
using System;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler {

        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press() {
            if(!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if(eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }

        protected internal override string HostState() { return "button " + name; }
    }

    /// <summary>
    /// Unlike the engine's Toggle, this one has no toggle group, so turning one on never turns
    /// others off, and nothing keeps one switched on.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {

        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool sendCallback) {
            if(m_IsOn == value) return;
            m_IsOn = value;
            if(sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle() {
            if(!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if(eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }

        protected internal override string HostState() { return "toggle " + name + ": " + (m_IsOn ? "on" : "off"); }
    }

    /// <summary>
    /// Unlike the engine's Slider, this one has no direction and no pointer handlers. It always
    /// acts as a horizontal left-to-right slider: only left and right step it, up and down always
    /// navigate, and clicks or drags never move it.
    /// </summary>
    public class Slider : Selectable {

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>
        /// Changing the range or wholeNumbers clamps (and rounds) the value again, with the event.
        /// </summary>
        public float minValue { get { return m_MinValue; } set { if(m_MinValue != value) { m_MinValue = value; Set(m_Value, true); } } }

        public float maxValue { get { return m_MaxValue; } set { if(m_MaxValue != value) { m_MaxValue = value; Set(m_Value, true); } } }

        public bool wholeNumbers { get { return m_WholeNumbers; } set { if(m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value, true); } } }

        public float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private float ClampValue(float input) {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(clamped) : clamped;
        }

        private void Set(float input, bool sendCallback) {
            float newValue = ClampValue(input);
            if(m_Value == newValue) return;
            m_Value = newValue;
            if(sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        private float stepSize { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

        /// <summary>
        /// Left and right change the value by a step when there is nothing to move to that way.
        /// </summary>
        public override void OnMove(AxisEventData eventData) {
            if(!IsActive() || !IsInteractable()) {
                base.OnMove(eventData);
                return;
            }
            if(eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) Set(value - stepSize, true);
            else if(eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) Set(value + stepSize, true);
            else base.OnMove(eventData);
        }

        internal override Selectable FindSelectableOnLeft() {
            return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
        }

        internal override Selectable FindSelectableOnRight() {
            return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
        }

        protected internal override string HostState() {
            return "slider " + name + ": " + value.ToString(CultureInfo.InvariantCulture)
                + " (" + m_MinValue.ToString(CultureInfo.InvariantCulture) + ".." + m_MaxValue.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
