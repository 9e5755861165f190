/*
 * Edits one number in the level editor inspector through a text input limited to integers or
 * decimals. Init writes the starting value without raising change events. Every later edit is
 * parsed, passed on through OnValueChanged and marks the level dirty. Empty or whitespace text
 * counts as 0, both when reading Value and when reporting an edit.
 */
using Evtenix.QuibleSphere.Helpers;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class FloatField : InspectorField
    {
        public float Value
        {
            // Blank text returns 0 without being parsed.
            get { return string.IsNullOrWhiteSpace(m_FloatField.text) == false ? m_FloatField.text.ParseFloat() : 0; }
        }

        public delegate void FloatEvent(float value);
        public event FloatEvent OnValueChanged = null;

        [SerializeField] private TMP_InputField m_FloatField = null;

        /// <summary>
        /// The listener is added in Start, and Init writes its text without notifying, so setting
        /// up the field neither raises OnValueChanged nor marks the level dirty.
        /// </summary>
        private void Start()
        {
            m_FloatField.onValueChanged.AddListener(OnFieldValueChanged);
        }

        public void Init(string label, float value, bool wholeNumbers)
        {
            LabelText = label;
            // Invariant culture always writes a period as the decimal separator, so 2.5 shows as
            // "2.5" whatever the system locale.
            m_FloatField.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture));

            m_FloatField.contentType = wholeNumbers ? TMP_InputField.ContentType.IntegerNumber : TMP_InputField.ContentType.DecimalNumber;
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        private void OnFieldValueChanged(string value)
        {
            // Clearing the field reports 0 rather than failing to parse.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = "0";
            }

            if (value.TryFloatParse(out float result))
            {
                OnValueChanged?.Invoke(result);
            }
            else
            {
                Debug.LogError("Couldn't parse float '" + value + "'. This shouldn't happen.");
            }

            // The level is marked dirty even when parsing fails and no event is raised.
            LevelEditor.MarkAsDirty();
        }
    }
}
