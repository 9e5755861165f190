/*
 * Edits a free text value in the level editor inspector. Init sets the text without raising
 * events. Each later edit is passed on through OnValueChanged and marks the level dirty.
 */
using TMPro;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class StringField : InspectorField
    {
        public delegate void StringEvent(string value);
        public event StringEvent OnValueChanged = null;

        [SerializeField] private TMP_InputField m_StringField = null;

        public string Value
        {
            get { return m_StringField.text; }
        }
        
        /// <summary>
        /// Hooked in Start, and Init writes its text without notifying, so the starting value never
        /// marks the level dirty.
        /// </summary>
        private void Start()
        {
            m_StringField.onValueChanged.AddListener(OnFieldValueChanged);
        }

        public void Init(string label, string value)
        {
            LabelText = label;

            m_StringField.SetTextWithoutNotify(value);
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Runs on every keystroke, so subscribers get each partial string as it is typed.
        /// </summary>
        private void OnFieldValueChanged(string value)
        {
            OnValueChanged?.Invoke(value);

            LevelEditor.MarkAsDirty();
        }
    }
}
