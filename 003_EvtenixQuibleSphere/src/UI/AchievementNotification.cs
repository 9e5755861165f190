/*
 * Shows a sliding pop-up for each achievement that StatsManager's event reports as unlocked, one
 * at a time. Each unlock looks up its entry in the settings asset and queues its icon, name and
 * description. CheckAchievements starts a DOTween sequence only when none is running. The sequence
 * slides the box in, holds it, slides it out, then hides it and calls CheckAchievements again, so
 * the queue drains in arrival order. The first instance survives scene loads, and later copies
 * destroy themselves.
 */
using System.Collections.Generic;
using DG.Tweening;
using Evtenix.QuibleSphere.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
	internal class AchievementNotification : MonoBehaviour
	{
		[SerializeField]
		private float m_SlideDuration = 0.5f;
		[SerializeField]
		private float m_StayDuration = 3;
		[SerializeField]
		private Ease m_EaseIn = Ease.Linear;
		[SerializeField]
		private Ease m_EaseOut = Ease.Linear;
		[SerializeField]
		private AchievementSettings m_AchievementSettings = null;
		[SerializeField]
		private RectTransform m_NotificationBox = null;
		[SerializeField]
		private Image m_Icon = null;
		[SerializeField]
		private TextMeshProUGUI m_Title = null;
		[SerializeField]
		private TextMeshProUGUI m_Description = null;
		[SerializeField]
		private float m_OffScreenPosition = 400;

		private Sequence m_AnimateSequence = null;
		private Queue<AchInfo> m_AchievementQueue = new Queue<AchInfo>();

		private static AchievementNotification instance = null;

		private void Awake()
		{
			// The first instance is kept and persists; any later copy is destroyed.
			if (instance != null)
			{
				Destroy(gameObject);
			}
			else
			{
				instance = this;
				DontDestroyOnLoad(gameObject);

				m_NotificationBox.gameObject.SetActive(false);
				// Parking the box at the off-screen x here gives the first slide its starting
				// point; later slides start where the previous exit tween left it.
				m_NotificationBox.anchoredPosition = new Vector2(m_OffScreenPosition, m_NotificationBox.anchoredPosition.y);
			}
		}

		private void OnEnable()
		{
			StatsManager.OnAchievementUnlocked += OnAchievementUnlocked;
		}

		private void OnDisable()
		{
			StatsManager.OnAchievementUnlocked -= OnAchievementUnlocked;
		}

		private void OnAchievementUnlocked(string identifier)
		{
			DoAchievementUnlocked(identifier);
		}

		private void DoAchievementUnlocked(string identifier)
		{
			AchievementSettings.AchievementEntry entry = m_AchievementSettings.GetAchievementEntry(identifier);
			m_AchievementQueue.Enqueue(new AchInfo(entry.UnlockedIcon, entry.Name, entry.Description));
			CheckAchievements();
		}

		private void CheckAchievements()
		{
			if (m_AchievementQueue.Count > 0)
			{
				// A new notice starts only when no sequence is playing, otherwise it waits in the
				// queue until the current one completes. A completed sequence is killed, and a
				// killed one reports not complete, so it counts as done as well.
				if (m_AnimateSequence == null || !m_AnimateSequence.IsActive() || m_AnimateSequence.IsComplete())
				{
					PopNotification(m_AchievementQueue.Dequeue());
				}
			}
		}

		private void PopNotification(AchInfo info)
		{
			m_Icon.sprite = info.icon;
			m_Title.text = info.title;
			m_Description.text = info.description;

			m_NotificationBox.gameObject.SetActive(true);

			m_AnimateSequence = DOTween.Sequence();
			// With the defaults the notice takes 0.5 s to reach x = -50, stays 3 s and takes 0.5 s
			// to leave, 4 s in all.
			m_AnimateSequence.Append(m_NotificationBox.DOAnchorPosX(-50, m_SlideDuration).SetEase(m_EaseIn));
			m_AnimateSequence.AppendInterval(m_StayDuration);
			m_AnimateSequence.Append(m_NotificationBox.DOAnchorPosX(m_OffScreenPosition, m_SlideDuration).SetEase(m_EaseOut));
			m_AnimateSequence.OnComplete(() =>
			{
				m_NotificationBox.gameObject.SetActive(false);
				// Hiding first and then checking the queue chains the next waiting notice straight
				// after this one ends.
				CheckAchievements();
			});
		}

		private struct AchInfo
		{
			public Sprite icon;
			public string title;
			public string description;

			public AchInfo(Sprite icon, string title, string description)
			{
				this.icon = icon;
				this.title = title;
				this.description = description;
			}
		}
	}
}
