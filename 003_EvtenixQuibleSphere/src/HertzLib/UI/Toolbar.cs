using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Evtenix.HertzLib.UI
{
    /// <summary>
    /// A row of option buttons of which one is chosen. Clicking an option or setting Value chooses
    /// it; a change raises OnValueChanged with the option's index. The chosen option's button is
    /// not interactable.
    /// </summary>
    public class Toolbar : MonoBehaviour
    {
        [SerializeField] private List<Button> m_Options = new List<Button>();
        [SerializeField] private int m_Value = 0;

        private readonly UnityEvent<int> m_OnValueChanged = new UnityEvent<int>();

        public List<Button> Options => m_Options;

        public UnityEvent<int> OnValueChanged => m_OnValueChanged;

        public int Value
        {
            get { return m_Value; }
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
                if (clamped == m_Value)
                    return;

                m_Value = clamped;
                UpdateButtons();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        private void Awake()
        {
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i;
                m_Options[i].onClick.AddListener(() => Value = index);
            }

            UpdateButtons();
        }

        private void UpdateButtons()
        {
            for (int i = 0; i < m_Options.Count; i++)
                m_Options[i].interactable = i != m_Value;
        }
    }
}
