using System;
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
    /// <summary>
    /// A heading of the settings list.
    /// </summary>
    internal class SettingsHeader : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Text = null;

        public void Init(string text)
        {
            m_Text.text = text;
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A labelled toggle of the settings list; a change calls back with the new value.
    /// </summary>
    internal class SettingsToggle : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Label = null;
        [SerializeField] private Toggle m_Toggle = null;

        public Toggle Toggle => m_Toggle;

        public void Init(string label, bool value, Action<bool> onValueChanged)
        {
            m_Label.text = label;
            m_Toggle.SetIsOnWithoutNotify(value);
            m_Toggle.onValueChanged.AddListener(v => onValueChanged(v));
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A labelled dropdown of the settings list; a change calls back with the option's index.
    /// </summary>
    internal class SettingsDropdown : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Label = null;
        [SerializeField] private TMP_Dropdown m_Dropdown = null;

        public TMP_Dropdown Dropdown => m_Dropdown;

        public void Init(string label, List<TMP_Dropdown.OptionData> options, int value, Action<int> onValueChanged)
        {
            m_Label.text = label;
            m_Dropdown.ClearOptions();
            m_Dropdown.AddOptions(options);
            m_Dropdown.SetValueWithoutNotify(value);
            m_Dropdown.onValueChanged.AddListener(v => onValueChanged(v));
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A labelled slider of the settings list; a change calls back with the new value.
    /// </summary>
    internal class SettingsSlider : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Label = null;
        [SerializeField] private Slider m_Slider = null;

        public Slider Slider => m_Slider;

        public void Init(string label, float minValue, float maxValue, bool wholeNumbers, float value, Action<float> onValueChanged)
        {
            m_Label.text = label;
            m_Slider.minValue = minValue;
            m_Slider.maxValue = maxValue;
            m_Slider.wholeNumbers = wholeNumbers;
            m_Slider.SetValueWithoutNotify(value);
            m_Slider.onValueChanged.AddListener(v => onValueChanged(v));
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Keeps the selected item of a scroll view in view; the leaderboard looks it up on its scroll
    /// view.
    /// </summary>
    internal class ScrollToSelected : MonoBehaviour
    {
    }
}
