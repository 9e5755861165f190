using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Evtenix.HertzLib.UI
{
    /// <summary>
    /// Picks a colour with a red, a green and a blue slider (0 to 1). Moving a slider raises
    /// OnValueChanged with the colour; setting CurrentColor moves the sliders without raising it.
    /// </summary>
    public class ColorPicker : MonoBehaviour
    {
        [SerializeField] private Slider m_Red = null;
        [SerializeField] private Slider m_Green = null;
        [SerializeField] private Slider m_Blue = null;
        [SerializeField] private Image m_Preview = null;

        private readonly UnityEvent<Color> m_OnValueChanged = new UnityEvent<Color>();
        private Color m_Color = Color.white;

        public UnityEvent<Color> OnValueChanged => m_OnValueChanged;

        public Color CurrentColor
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                m_Red.SetValueWithoutNotify(value.r);
                m_Green.SetValueWithoutNotify(value.g);
                m_Blue.SetValueWithoutNotify(value.b);
                m_Preview.color = value;
            }
        }

        private void Awake()
        {
            m_Red.onValueChanged.AddListener(OnSliderChanged);
            m_Green.onValueChanged.AddListener(OnSliderChanged);
            m_Blue.onValueChanged.AddListener(OnSliderChanged);
        }

        private void OnSliderChanged(float value)
        {
            m_Color = new Color(m_Red.value, m_Green.value, m_Blue.value, 1f);
            m_Preview.color = m_Color;
            m_OnValueChanged.Invoke(m_Color);
        }
    }
}
