/*
 * Fills one achievement entry in a list. Init sets the icon, name and description and masks secret
 * entries that are still locked. With no progress it hides the progress widgets at a row height of
 * 80; otherwise it shows a bar and a percentage at 90, read from a stat through the nested
 * AchievementProgress. The Button is fetched lazily and cached, and an implicit conversion lets
 * the box be used wherever a Button is expected.
 */
using Evtenix.QuibleSphere.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
	[RequireComponent(typeof(Button))]
	internal class AchievementBox : MonoBehaviour
	{
		[SerializeField]
		private RectTransform m_MyRectTransform = null;
		[SerializeField]
		private Image m_IconImage = null;
		[SerializeField]
		private TextMeshProUGUI m_NameLabel = null;
		[SerializeField]
		private TextMeshProUGUI m_DescriptionLabel = null;
		[SerializeField]
		private Image m_ProgressBarBackground = null;
		[SerializeField]
		private Image m_ProgressBar = null;
		[SerializeField]
		private TextMeshProUGUI m_ProgressText = null;

		private Button buttonComp = null;
		public bool IsUnlocked { get; private set; }

		public Button ButtonComp
		{
			get
			{
				if (!buttonComp)
				{
					buttonComp = GetComponent<Button>();
				}

				return buttonComp;
			}
		}

		public void Init(string name, string description, bool unlocked, bool isSecret, AchievementProgress progress, Sprite icon)
		{
			// A null icon keeps whatever sprite the Image already has.
			if (icon != null)
			{
				m_IconImage.sprite = icon;
			}

			IsUnlocked = unlocked;

			// Only locked secrets are masked, and a blank description stays blank rather than
			// getting placeholders.
			if (isSecret && !unlocked)
			{
				m_NameLabel.text = "?????????";
				m_DescriptionLabel.text = !string.IsNullOrWhiteSpace(description) ? "????????????" : string.Empty;
			}
			else
			{
				m_NameLabel.text = name;
				m_DescriptionLabel.text = !string.IsNullOrWhiteSpace(description) ? description : string.Empty;
			}

			if (progress == null)
			{
				m_MyRectTransform.sizeDelta = new Vector2(m_MyRectTransform.sizeDelta.x, 80);
				m_ProgressBarBackground.gameObject.SetActive(false);
				m_ProgressBar.gameObject.SetActive(false);
				m_ProgressText.gameObject.SetActive(false);
			}
			else
			{
				m_MyRectTransform.sizeDelta = new Vector2(m_MyRectTransform.sizeDelta.x, 90);

				float p = progress.GetProgress();
				// The background is hidden only at exactly full progress; for example stat 7 of
				// max 10 gives 0.7, a visible background and the text "70%", since F0 rounds to
				// whole percent.
				m_ProgressBarBackground.gameObject.SetActive(p != 1);
				m_ProgressBar.gameObject.SetActive(true);
				m_ProgressText.gameObject.SetActive(true);
				m_ProgressBar.fillAmount = p;
				m_ProgressText.text = (p * 100).ToString("F0") + "%";
			}
		}

		public static implicit operator Button(AchievementBox box)
		{
			return box.ButtonComp;
		}

		[System.Serializable]
		public class AchievementProgress
		{
			[SerializeField]
			private string m_AchievementID = null;
			[SerializeField]
			private string m_StatName = null;
			[SerializeField]
			private int m_MaxStat = 0;

			public string AchievementID
			{
				get { return m_AchievementID; }
			}

			public string StatName
			{
				get { return m_StatName; }
			}

			public float GetProgress()
			{
				// The float cast keeps the division fractional; values past the maximum are
				// clamped to 1 below so the bar never overfills.
				float p = (float)StatsManager.GetInt(StatName) / m_MaxStat;

				if (p > 1)
				{
					p = 1;
				}

				return p;
			}
		}
	}
}
