// Stand-in for TextMesh Pro's TMP_Dropdown (the package is not in the repository): a list of options
// and the chosen one, shown in its caption text. Setting the value raises onValueChanged when it
// changes; the host picks an option (UIHost.Pick) instead of opening the list.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {

    public class TMP_Dropdown : Selectable {

        [Serializable]
        public class OptionData {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }

            public OptionData(string text) { m_Text = text; }

            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get { return m_Text; } set { m_Text = value; } }

            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>
        /// Kept within the options.
        /// </summary>
        public int value { get { return m_Value; } set { SetValue(value, true); } }

        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        private void SetValue(int input, bool sendCallback) {
            if(m_Options.Count == 0) return;
            int newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if(newValue == m_Value) return;
            m_Value = newValue;
            RefreshShownValue();
            if(sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue() {
            if(m_CaptionText == null) return;
            m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : string.Empty;
        }

        public void AddOptions(List<OptionData> options) {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options) {
            foreach(string option in options) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions() {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// As when the list is opened and an option chosen: the dropdown is selected, then takes
        /// the option.
        /// </summary>
        protected override bool HostPick(int index) {
            if(!IsActive() || !IsInteractable() || index < 0 || index >= m_Options.Count) return false;
            EventSystem es = EventSystem.current;
            if(es != null) es.SetSelectedGameObject(gameObject);
            value = index;
            return true;
        }

        protected override string HostState() {
            var sb = new StringBuilder("dropdown ").Append(name).Append(": ").Append(m_Value).Append(" [");
            for(int i = 0; i < m_Options.Count; i++) sb.Append(i > 0 ? " | " : "").Append(i).Append(" \"").Append(m_Options[i].text).Append('"');
            return sb.Append(']').ToString();
        }
    }
}
