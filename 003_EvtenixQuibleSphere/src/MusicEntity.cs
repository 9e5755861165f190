/*
 * Plays background music plus a ticking track whose volume follows the level timer. The first
 * non-simple instance becomes the shared instance and survives scene loads, and later ones destroy
 * themselves. The ticking track starts muted with its configured volume stored. It fades in as the
 * timer drops under ten and fades out when the timer rises above ten. It is silenced on level
 * start, on level finish and on each scene load. With simple set, only the focus pause and the
 * static Play call act.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace Evtenix.QuibleSphere
{
	internal class MusicEntity : MonoBehaviour
	{
		[SerializeField] private AudioSource m_MusicAudio;
		[SerializeField] private AudioSource m_TickingAudio;

		public AudioSource MusicAudio => m_MusicAudio;

		public AudioSource TickingAudio => m_TickingAudio;

		[SerializeField] private bool simple;

		private bool m_StartedFade;
		private float m_OriginalTickingVolume;

		private Tween m_TickingFadeTween;

		/// <summary>
		/// Set in Awake by the first non-simple object. The getter falls back to a scene search
		/// when this is unset or the object is destroyed.
		/// </summary>
		private static MusicEntity instance;

		public static MusicEntity Instance
		{
			get
			{
				if (!instance)
				{
					instance = FindObjectOfType<MusicEntity>();
				}

				return instance;
			}
		}

		private void Awake()
		{
			if (simple)
			{
				return;
			}

			if (instance != null)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;

			DontDestroyOnLoad(gameObject);

			if (m_TickingAudio)
			{
				// Kept so the fade-in can return to the volume set in the editor, while the source
				// itself starts muted.
				m_OriginalTickingVolume = m_TickingAudio.volume;
				m_TickingAudio.volume = 0;
			}
		}

		private void OnEnable()
		{
			GameController.OnLevelStarted += OnLevelStarted;
			GameController.OnLevelFinished += OnLevelFinished;
			GameController.OnTimerChanged += OnTimerChanged;
			SceneManager.sceneLoaded += OnSceneChanged;
		}

		private void OnDisable()
		{
			GameController.OnLevelStarted -= OnLevelStarted;
			GameController.OnLevelFinished -= OnLevelFinished;
			GameController.OnTimerChanged -= OnTimerChanged;
			SceneManager.sceneLoaded -= OnSceneChanged;
		}

		private void OnLevelStarted(int levelIndex)
		{
			if (simple)
			{
				return;
			}

			m_TickingFadeTween?.Kill();
			m_TickingFadeTween = null;

			m_TickingAudio.volume = 0;
		}

		private void OnLevelFinished(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths)
		{
			if (simple)
			{
				return;
			}

			m_TickingFadeTween?.Kill();
			m_TickingFadeTween = null;

			m_TickingAudio.DOFade(0, 0.4f);
		}

		private void OnTimerChanged(float timer)
		{
			if (simple)
			{
				return;
			}

			// m_StartedFade makes each crossing start one tween rather than one per timer tick. At
			// exactly 10 neither branch runs, so the current fade holds.
			if (timer < 10 && !m_StartedFade)
			{
				m_StartedFade = true;

				m_TickingFadeTween?.Kill();
				m_TickingFadeTween = m_TickingAudio.DOFade(m_OriginalTickingVolume, 5);
			}

			if (timer > 10 && m_StartedFade)
			{
				m_StartedFade = false;

				m_TickingFadeTween?.Kill();
				m_TickingFadeTween = m_TickingAudio.DOFade(0, 0.6f);
			}
		}

		private void OnSceneChanged(Scene scene, LoadSceneMode mode)
		{
			if (simple)
			{
				return;
			}

			m_TickingFadeTween?.Kill();
			m_TickingFadeTween = null;

			if (m_TickingAudio != null)
			{
				m_TickingAudio.volume = 0;
			}
		}

		private void OnApplicationFocus(bool focus)
		{
			if (!focus)
			{
				m_MusicAudio.Pause();
				if (m_TickingAudio != null)
				{
					m_TickingAudio.Pause();
				}
			}
			else
			{
				m_MusicAudio.UnPause();
				if (m_TickingAudio != null)
				{
					m_TickingAudio.UnPause();
				}
			}
		}

		public static void Play()
		{
			if (Instance)
			{
				Instance.m_MusicAudio.Play();
				if (Instance.m_TickingAudio != null)
				{
					Instance.m_TickingAudio.Play();
				}
			}
		}
	}
}
