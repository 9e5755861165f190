/*
 * Fills a challenge entry with its name, its short description and a checkmark that is shown when
 * ProgressManager reports the challenge finished, then wires the cached Button to the given
 * callback.
 */
using System;
using Evtenix.QuibleSphere.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
	[RequireComponent(typeof(Button))]
	internal class ChallengeButton : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI m_ChallengeNameText = null;
		[SerializeField]
		private TextMeshProUGUI m_DescriptionText = null;
		[SerializeField]
		private GameObject m_Checkmark = null;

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

		public void Init(GameChallenge challenge, Action onClick)
		{
			m_ChallengeNameText.text = challenge.ChallengeName;
			m_DescriptionText.text = challenge.ShortDescription;
			m_Checkmark.SetActive(ProgressManager.GetChallengeProgress(challenge.ID).Finished);

			// Each Init call adds one more listener and none are removed here, so initializing the
			// same button twice runs onClick twice per click.
			ButtonComp.onClick.AddListener(() =>
			{
				onClick();
			});
		}
	}
}
