// Stand-in for TextMesh Pro's TMP_InputField (the package is not in the repository): selected, it
// takes the keyboard (the EventSystem then neither navigates nor submits); typed characters are
// checked against its content type and each change raises onValueChanged; Return, or losing the
// selection, ends the edit with onEndEdit. Setting text raises onValueChanged when it changes.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {

    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler {

        public enum ContentType {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9,
        }

        // The engine's key codes; KeyCode names them once the engine stand-in's Input has them.
        private const KeyCode Return = KeyCode.Return, KeypadEnter = KeyCode.KeypadEnter;

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_HasFocus;

        /// <summary>
        /// The text object that shows the field's text (kept up to date; stars for a password).
        /// </summary>

        public string text { get { return m_Text; } set { SetText(value, true); } }

        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public bool isFocused { get { return m_HasFocus; } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback) {
            value = value ?? string.Empty;
            if(m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if(sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel() {
            if(m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        /// <summary>
        /// Focuses the field (if active and interactable): it takes the keys, its text all selected.
        /// </summary>
        private void ActivateInputField() {
            if(!IsActive() || !IsInteractable()) return;
            m_HasFocus = true;
        }

        private void DeactivateInputField() {
            if(!m_HasFocus) return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData) {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if(eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData) {
            if(!isFocused) ActivateInputField();
        }

        /// <summary>
        /// While focused it takes the frame's keys; Return ends the edit.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) {
            if(!m_HasFocus) return;
            if(Input.GetKeyDown(Return) || Input.GetKeyDown(KeypadEnter)) DeactivateInputField();
            eventData.Use();
        }

        /// <summary>
        /// The character as the content type lets it be typed at the end of text, or 0.
        /// </summary>
        private char Validate(string current, char c) {
            switch(m_ContentType) {
                case ContentType.IntegerNumber:
                    if(c == '-') return current.Length == 0 ? c : '\0';
                    return c >= '0' && c <= '9' ? c : '\0';
                case ContentType.DecimalNumber:
                    if(c == '-') return current.Length == 0 ? c : '\0';
                    if(c == '.') return current.IndexOf('.') < 0 ? c : '\0';
                    return c >= '0' && c <= '9' ? c : '\0';
                case ContentType.Pin:
                    return c >= '0' && c <= '9' ? c : '\0';
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c) ? c : '\0';
                default:
                    return c;
            }
        }

        protected override bool HostType(string typed) {
            if(!IsActive() || !IsInteractable()) return false;
            EventSystem es = EventSystem.current;
            if(es != null) es.SetSelectedGameObject(gameObject);
            ActivateInputField();
            if(!m_HasFocus) return false;
            // The text is all selected on focus: the first character typed replaces it; typing
            // nothing is taken as deleting it.
            bool replaced = false;
            if(typed.Length == 0) SetText(string.Empty, true);
            foreach(char c in typed) {
                string basis = replaced ? m_Text : string.Empty;
                char accepted = Validate(basis, c);
                if(accepted == '\0') continue;
                replaced = true;
                SetText(basis + accepted, true);
            }
            DeactivateInputField();
            return true;
        }

        protected override string HostState() {
            return "input " + name + ": \"" + m_Text.Replace("\n", "\\n") + "\"" + (m_HasFocus ? " (editing)" : "");
        }
    }
}
