/*
 * Shows a stat as a name and an integer value on a button. The implicit conversion lets a StatBox
 * be passed wherever a Button is expected, through the lazily cached ButtonComp.
 */
namespace Evtenix.QuibleSphere.UI
{
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Button))]
	internal class StatBox : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI m_NameLabel;
		[SerializeField]
		private TextMeshProUGUI m_ValueLabel;

		private Button m_ButtonComp;

		public Button ButtonComp
		{
			get
			{
				if (!m_ButtonComp)
				{
					m_ButtonComp = GetComponent<Button>();
				}

				return m_ButtonComp;
			}
		}

		public void Init(string name, int value)
		{
			m_NameLabel.text = name;
			m_ValueLabel.text = value.ToString();
		}

		public static implicit operator Button(StatBox box)
		{
			return box.ButtonComp;
		}
	}
}
