/*
 * Holds the widgets of one remap row: a label, a keyboard button, a controller button and a fill
 * image per column used as a countdown. Initialize shows or hides each button for the row's kind,
 * and the text properties find each button's TextMeshProUGUI child on first use and cache it.
 */
namespace Evtenix.QuibleSphere.UI
{
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	internal class SettingsRemapRow : MonoBehaviour
	{
		#region Serialized Fields
		[SerializeField]
		private TextMeshProUGUI m_Label;
		[SerializeField]
		private Button m_KeyboardButton;
		[SerializeField]
		private Button m_ControllerButton;
		[SerializeField]
		private Image m_KeyboardTimer;
		[SerializeField]
		private Image m_ControllerTimer;
		#endregion

		public string Label { get => m_Label.text; set => m_Label.text = value; }
		public Button KeyboardButton => m_KeyboardButton;
		public Button ControllerButton => m_ControllerButton;
		public Image KeyboardTimer { get => m_KeyboardTimer; set => m_KeyboardTimer = value; }
		public Image ControllerTimer { get => m_ControllerTimer; set => m_ControllerTimer = value; }

		public string KeyboardButtonText
		{
			get
			{
				// Unity's bool test is false for a missing or destroyed component, so the child
				// lookup repeats on each access until a label is found.
				if (!m_KeyboardButtonText)
				{
					m_KeyboardButtonText = m_KeyboardButton.GetComponentInChildren<TextMeshProUGUI>();
				}

				return m_KeyboardButtonText.text;
			}
			set
			{
				if (!m_KeyboardButtonText)
				{
					m_KeyboardButtonText = m_KeyboardButton.GetComponentInChildren<TextMeshProUGUI>();
				}

				m_KeyboardButtonText.text = value;
			}
		}
		public string ControllerButtonText
		{
			get
			{
				if (!m_ControllerButtonText)
				{
					m_ControllerButtonText = m_ControllerButton.GetComponentInChildren<TextMeshProUGUI>();
				}

				return m_ControllerButtonText.text;
			}
			set
			{
				if (!m_ControllerButtonText)
				{
					m_ControllerButtonText = m_ControllerButton.GetComponentInChildren<TextMeshProUGUI>();
				}

				m_ControllerButtonText.text = value;
			}
		}

		/// <summary>
		/// These expose Image.fillAmount, which Unity clamps to the range 0 to 1.
		/// </summary>
		public float KeyboardTimerFill { get => m_KeyboardTimer.fillAmount; set => m_KeyboardTimer.fillAmount = value; }
		public float ControllerTimerFill { get => m_ControllerTimer.fillAmount; set => m_ControllerTimer.fillAmount = value; }

		private TextMeshProUGUI m_KeyboardButtonText;
		private TextMeshProUGUI m_ControllerButtonText;

		/// <summary>
		/// The active states set here are what SetupNavigation reads to decide which buttons to
		/// link.
		/// </summary>
		public void Initialize(string label, bool enableKeyboard, bool enableController)
		{
			m_Label.text = label;
			m_KeyboardButton.gameObject.SetActive(enableKeyboard);
			m_ControllerButton.gameObject.SetActive(enableController);
		}
	}
}
