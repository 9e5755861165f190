/*
 * Edits a Vector3 in the level editor inspector through three text inputs, one per axis. Value
 * rebuilds the vector by parsing all three texts, using 0 for any that fails. An edit to any axis
 * reports the whole vector through OnValueChanged and marks the level dirty. Assigning Value
 * writes all three texts silently, then reports once.
 */
using Evtenix.QuibleSphere.Helpers;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class Vector3Field : InspectorField
    {
        public delegate void Vector3Event(Vector3 value);
        public event Vector3Event OnValueChanged = null;

        [SerializeField] private TMP_InputField m_XField = null;
        [SerializeField] private TMP_InputField m_YField = null;
        [SerializeField] private TMP_InputField m_ZField = null;

        public Vector3 Value
        {
            get {
                // Each axis falls back to 0 on its own, so the texts "1.5", "abc" and "" give
                // (1.5, 0, 0).
                return  new Vector3(m_XField.text.TryFloatParse(out float xResult) == true ? xResult : 0,
                     m_YField.text.TryFloatParse(out float yResult) == true ? yResult : 0,
                     m_ZField.text.TryFloatParse(out float zResult) == true ? zResult : 0);
            }

            // Writing the texts without notifying and then firing once gives one event and one
            // dirty mark, not three.
            set
            {
                SetValueWithoutNotify(value);
                InvokeValueChanged();
            }
        }

        private void Start()
        {
            m_XField.onValueChanged.AddListener(OnXFieldChanged);
            m_YField.onValueChanged.AddListener(OnYFieldChanged);
            m_ZField.onValueChanged.AddListener(OnZFieldChanged);
        }

        public void Init(string label, Vector3 value)
        {
            LabelText = label;

            SetValueWithoutNotify(value);
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// The three per-axis handlers ignore the changed string and re-read every field through
        /// Value.
        /// </summary>
        private void OnZFieldChanged(string value)
        {
            InvokeValueChanged();
        }

        private void OnYFieldChanged(string value)
        {
            InvokeValueChanged();
        }

        private void OnXFieldChanged(string value)
        {
            InvokeValueChanged();
        }

        private void InvokeValueChanged()
        {
            OnValueChanged?.Invoke(Value);

            LevelEditor.MarkAsDirty();
        }

        public void SetValueWithoutNotify(Vector3 value)
        {
            // Invariant culture keeps a period as the decimal separator, for example 0.25 is
            // written "0.25".
            m_XField.SetTextWithoutNotify(value.x.ToString(CultureInfo.InvariantCulture));
            m_YField.SetTextWithoutNotify(value.y.ToString(CultureInfo.InvariantCulture));
            m_ZField.SetTextWithoutNotify(value.z.ToString(CultureInfo.InvariantCulture));
        }
    }
}
