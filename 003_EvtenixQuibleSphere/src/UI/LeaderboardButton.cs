/*
 * Holds one leaderboard row's labels in both TextMeshPro and legacy Text form, and registers
 * itself with UpdateManager for GameUpdate calls while it is enabled. For a developer row it
 * cycles the username colour through a gradient, updating whichever label kinds are assigned.
 * PreInit saves the button's colours and prepares a copy with a half-transparent grey normal
 * colour.
 */
using Evtenix.HertzLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
	internal class LeaderboardButton : MonoBehaviour, IUpdate
	{
		[SerializeField]
		private Gradient m_DeveloperGradient = new Gradient();
		[SerializeField]
		private float m_GradientSpeed = 0.5f;

		[SerializeField]
		private TextMeshProUGUI m_RankTextPro = null;
		[SerializeField]
		private TextMeshProUGUI m_UsernameTextPro = null;
		[SerializeField]
		private TextMeshProUGUI m_TimeTextPro = null;
		[SerializeField]
		private TextMeshProUGUI m_DeathsTextPro = null;

		[SerializeField]
		private Text m_RankText = null;
		[SerializeField]
		private Text m_UsernameText = null;
		[SerializeField]
		private Text m_TimeText = null;
		[SerializeField]
		private Text m_DeathsText = null;

		private Button m_ButtonComp;
		private ColorBlock m_OriginalColors;
		private ColorBlock m_MyColors;

		// Status booleans.
		private bool m_IsDeveloper;

		private Button ButtonComp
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

		public void PreInit()
		{
			m_OriginalColors = ButtonComp.colors;

			// ColorBlock is a struct, so this copy can be changed without touching the saved
			// original.
			m_MyColors = m_OriginalColors;
			m_MyColors.normalColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		}

		private void OnEnable()
		{
			UpdateManager.AddUpdate(this);
		}

		private void OnDisable()
		{
			UpdateManager.RemoveUpdate(this);
		}

		public void GameUpdate()
		{
			if (m_IsDeveloper)
			{
				if (m_UsernameText)
				{
					// Repeat wraps the scaled time into 0..1; at speed 0.5 the gradient loops
					// every 2 seconds, so at time 3 it samples 0.5.
					m_UsernameText.color = m_DeveloperGradient.Evaluate(Mathf.Repeat(Time.time * m_GradientSpeed, 1.0f));
				}

				if (m_UsernameTextPro)
				{
					m_UsernameTextPro.color = m_DeveloperGradient.Evaluate(Mathf.Repeat(Time.time * m_GradientSpeed, 1.0f));
				}
			}
		}
	}
}
