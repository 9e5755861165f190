/*
 * Shows a colour swatch in the level editor inspector and lets the user change it through the
 * shared colour picker window. Clicking the swatch seeds the picker with the current colour, opens
 * it, and subscribes to its changes. Each picked colour is written to the swatch and passed on
 * through OnValueChanged. Closing the window removes both subscriptions, so the picker stops
 * driving this field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class ColorField : InspectorField
    {
        public delegate void ColorEvent(Color value);
        public event ColorEvent OnValueChanged = null;

        [SerializeField] private Button m_Button = null;
        [SerializeField] private Image m_ColorImage = null;

        /// <summary>
        /// Reads the swatch image directly, so it returns whatever Init or the picker last wrote.
        /// </summary>
        public Color Value
        {
            get { return m_ColorImage.color; }
        }

        /// <summary>
        /// The click listener is added in Awake, so it is wired before Init can run.
        /// </summary>
        private void Awake()
        {
            m_Button.onClick.AddListener(OnButtonClick);
        }

        public void Init(string label, Color value)
        {
            LabelText = label;
            // Alpha is forced to 1, so a value passed in with alpha 0.3 is shown fully opaque.
            m_ColorImage.color = new Color(value.r, value.g, value.b, 1);
        }

        private void OnButtonClick()
        {
            UI.ColorPickerWindow.ColorPicker.CurrentColor = new Color(m_ColorImage.color.r, m_ColorImage.color.g, m_ColorImage.color.b, 1);
            UI.ColorPickerWindow.Show(true);
            UI.ColorPickerWindow.ColorPicker.OnValueChanged.AddListener(OnSetValue);
            UI.ColorPickerWindow.OnWindowClose += OnPickerClose;
        }

        /// <summary>
        /// Unhooking on close matters because the picker window is shared; otherwise another
        /// ColorField opening it later would also push its colours into this swatch.
        /// </summary>
        private void OnPickerClose()
        {
            UI.ColorPickerWindow.ColorPicker.OnValueChanged.RemoveListener(OnSetValue);
            UI.ColorPickerWindow.OnWindowClose -= OnPickerClose;
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        private void OnSetValue(Color value)
        {
            m_ColorImage.color = value;
            OnValueChanged?.Invoke(value);
        }
    }
}
