/*
 * Edits a true/false value in the level editor inspector. Init sets the state without raising
 * events. Each user toggle is passed on through OnValueChanged and marks the level dirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class ToggleField : InspectorField
    {
        public delegate void BoolEvent(bool value);
        public event BoolEvent OnValueChanged = null;

        [SerializeField] private Toggle m_Toggle = null;

        public bool Value
        {
            get { return m_Toggle.isOn; }
        }


        private void Start()
        {
            m_Toggle.onValueChanged.AddListener(OnFieldValueChanged);
        }

        public void Init(string label, bool value)
        {
            LabelText = label;

            // Setting the state without notifying keeps Init from raising OnValueChanged or
            // marking the level dirty.
            m_Toggle.SetIsOnWithoutNotify(value);
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        private void OnFieldValueChanged(bool value)
        {
            OnValueChanged?.Invoke(value);

            LevelEditor.MarkAsDirty();
        }
    }
}
