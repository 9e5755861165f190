/*
 * Runs the in-game pause menu. UpdateManager polls GameUpdate, which toggles pause on the "Pause"
 * button only when CanPause is set, outside the level editor, and while no view slide is running.
 * Level start and finish events switch CanPause on and off, and the bug reporter saves and
 * restores it. Pausing sets timeScale to 0, shows the cursor, lowers the music lowpass cutoff to
 * 350 and shows the pause view. The settings view slides in and out with DOTween anchor tweens,
 * and input is ignored until a slide completes.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere
{
	internal class PauseManager : MonoBehaviour, IUpdate
	{
		[SerializeField] private AudioMixerGroup m_MusicMix = null;
		[SerializeField] private ChallengeSettings m_ChallengeSettings = null;

		[SerializeField] private RectTransform m_PauseView = null;
		[SerializeField] private Button m_ResumeButton = null;
		[SerializeField] private Button m_RestartButton = null;
		[SerializeField] private Button m_SettingsButton = null;
		[SerializeField] private Button m_MainMenuButton = null;

		/// <summary>
		/// Holds CanPause from the moment the bug reporter opened, so it can be put back on
		/// dismissal.
		/// </summary>
		private bool m_PreviousCanPause;
		/// <summary>
		/// False while a view slide runs. GameUpdate ignores both buttons until the tween's
		/// OnComplete sets it back.
		/// </summary>
		private bool m_AcceptInput = true;

		/// <summary>
		/// Either m_PauseView or Settings.SettingsView. TogglePause and the device-change handler
		/// use it to choose what to show and select.
		/// </summary>
		private RectTransform m_CurrentView;

		/// <summary>
		/// Starts false in Start. It turns true on the level's late start and false on finish,
		/// restart, main menu, or while the bug reporter is open.
		/// </summary>
		public static bool CanPause { get; set; }
		public static bool IsPaused { get; private set; }

		public static bool IsLevelEditor { get; set; }

		private SettingsManager Settings { get => SettingsManager.Instance; }

		public static event PauseEvent OnPaused;

		public delegate void PauseEvent();

		private List<Selectable> m_Selectables = new List<Selectable>();

		/// <summary>
		/// The navigation order is resume, restart, settings, main menu. In a challenge that
		/// forbids restarts, the restart button is hidden and left out, so vertical navigation
		/// skips it.
		/// </summary>
		private void Start()
		{
			CanPause = false;
			m_CurrentView = m_PauseView;
			m_PauseView.gameObject.SetActive(false);

			m_ResumeButton.onClick.AddListener(ClickResume);
			m_RestartButton.onClick.AddListener(ClickRestart);
			m_SettingsButton.onClick.AddListener(ClickSettings);
			m_MainMenuButton.onClick.AddListener(ClickMainMenu);

			m_Selectables.Add(m_ResumeButton);
			if (m_ChallengeSettings.DoingChallenge)
			{
				if (!m_ChallengeSettings.CurrentChallenge.CanRestartLevels)
				{
					m_RestartButton.gameObject.SetActive(false);
				}
				else
				{
					m_Selectables.Add(m_RestartButton);
				}
			}
			else
			{
				m_Selectables.Add(m_RestartButton);
			}
			m_Selectables.Add(m_SettingsButton);
			m_Selectables.Add(m_MainMenuButton);

			UIManager.CreateVerticalNavigation(m_Selectables);
		}

		private void OnEnable()
		{
			GameController.OnLevelLateStarted += OnLevelStarted;
			GameController.OnLevelFinished += OnLevelFinished;

			GameInputManager.OnDeviceChange += OnInputChanged;

			SettingsManager.OnClickBack += OnSettingsClickBack;

			BugReporter.OnOpenBugReport += OnOpenBugReporter;
			BugReporter.OnDismissBugReport += OnCloseBugReporter;

			UpdateManager.AddUpdate(this);
		}

		private void OnDisable()
		{
			GameController.OnLevelLateStarted -= OnLevelStarted;
			GameController.OnLevelFinished -= OnLevelFinished;

			GameInputManager.OnDeviceChange -= OnInputChanged;

			SettingsManager.OnClickBack -= OnSettingsClickBack;

			BugReporter.OnOpenBugReport -= OnOpenBugReporter;
			BugReporter.OnDismissBugReport -= OnCloseBugReporter;

			UpdateManager.RemoveUpdate(this);

			// IsPaused is static and outlives this object, so it is cleared here rather than left
			// true.
			IsPaused = false;
		}

		/// <summary>
		/// Losing focus pauses the game only when pausing is allowed and the game is not already
		/// paused.
		/// </summary>
		private void OnApplicationFocus(bool focus)
		{
			if (!focus && CanPause && !IsPaused)
			{
				TogglePause(true);
			}
		}

		private void OnLevelFinished(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths)
		{
			CanPause = false;
		}

		private void OnLevelStarted(int levelIndex)
		{
			CanPause = true;
		}

		/// <summary>
		/// When a controller becomes the device while paused, the current view gets a selection so
		/// controller navigation has a starting point.
		/// </summary>
		private void OnInputChanged(InputDevice device)
		{
			if (device == InputDevice.Controller && IsPaused)
			{
				if (m_CurrentView == m_PauseView)
				{
					m_ResumeButton.Select();
				}
				else
				{
					if (Settings != null && m_CurrentView == Settings.SettingsView)
					{
						Settings.Select();
					}
				}
			}
		}

		private void OnCloseBugReporter()
		{
			CanPause = m_PreviousCanPause;
		}

		private void OnOpenBugReporter()
		{
			m_PreviousCanPause = CanPause;
			CanPause = false;
		}

		private void ClickResume()
		{
			TogglePause(false);
		}

		private void ClickRestart()
		{
			// 22000 is the same cutoff TogglePause uses when it unpauses.
			m_MusicMix.audioMixer.SetFloat("MusicLowpass", 22000f);

			GameController.Instance.ReplayLevel();

			IsPaused = false;
			CanPause = false;
			m_PauseView.gameObject.SetActive(false);
		}

		private void ClickSettings()
		{
			if (Settings != null)
			{
				SwitchView(Settings.SettingsView, true);

				if (GameInputManager.CurrentDevice == InputDevice.Controller)
				{
					Settings.Select();
				}

				GameInputManager.SetButtons(new ControllerDesignBinding("Confirm", InputLayout.ConfirmButton), new ControllerDesignBinding("Back", InputLayout.CancelButton));
			}
			else
			{
				throw new System.NullReferenceException("No settings in the scene!");
			}
		}

		private void OnSettingsClickBack()
		{
			SwitchView(m_PauseView, false);

			if (GameInputManager.CurrentDevice == InputDevice.Controller)
			{
				m_SettingsButton.Select();
			}

			GameInputManager.SetButtons(new ControllerDesignBinding("Confirm", InputLayout.ConfirmButton));
		}

		private void ClickMainMenu()
		{
			m_MusicMix.audioMixer.SetFloat("MusicLowpass", 22000f);
			CanPause = false;
			GameController.Instance.MainMenu();
		}

		/// <summary>
		/// "UI Cancel" acts only while the settings view is current, and is passed on to
		/// Settings.OnPressBack.
		/// </summary>
		public void GameUpdate()
		{
			if (GameInputManager.GetButtonDown("Pause") && !IsLevelEditor && CanPause && m_AcceptInput)
			{
				TogglePause(!IsPaused);
			}

			if (IsPaused && GameInputManager.GetButtonDown("UI Cancel") && Settings != null && m_AcceptInput)
			{
				if (m_CurrentView == Settings.SettingsView)
				{
					Settings.OnPressBack();
				}
			}
		}

		/// <summary>
		/// Unpausing from the settings view takes this path: the first check fails, the second
		/// hides the settings view and makes the pause view current again with full-screen anchors.
		/// The pause view was already deactivated by SwitchView, so the next pause opens on it.
		/// </summary>
		public void TogglePause(bool toggle)
		{
			IsPaused = toggle;
			Time.timeScale = toggle ? 0f : 1f;
			CursorManager.ShowCursor(toggle);

			m_MusicMix.audioMixer.SetFloat("MusicLowpass", toggle ? 350 : 22000);

			if (m_CurrentView == m_PauseView)
			{
				m_PauseView.gameObject.SetActive(toggle);
			}

			if (Settings != null && m_CurrentView == Settings.SettingsView)
			{
				Settings.SettingsView.gameObject.SetActive(toggle);
				m_CurrentView = m_PauseView;
				SetRectTransformAnchors(m_CurrentView, 0f, 0f, 1f, 1f);
			}

			OnPaused?.Invoke();
			if (toggle)
			{
				GameInputManager.SetButtons(new ControllerDesignBinding("Confirm", InputLayout.ConfirmButton));
				if (GameInputManager.CurrentDevice == InputDevice.Controller)
				{
					if (m_CurrentView == m_PauseView)
					{
						m_ResumeButton.Select();
					}
					else
					{
						if (Settings != null && m_CurrentView == Settings.SettingsView)
						{
							Settings.Select();
						}
					}
				}
			}
			else
			{
				// Clears the UI selection and the controller button hints once the game resumes.
				EventSystem.current.SetSelectedGameObject(null);
				GameInputManager.SetButtons(null);
			}
		}

		/// <summary>
		/// Blocks input and UI navigation during the slide. The new view only becomes active while
		/// paused. Going forward, it starts off-screen to the right (anchors x 1 to 2) while the
		/// old view slides left. Going back, the new view enters from the left while the old view
		/// slides right. Both slides last 0.4 seconds.
		/// </summary>
		private void SwitchView(RectTransform newView, bool forward)
		{
			m_AcceptInput = false;

			EventSystem.current.sendNavigationEvents = false;

			if (IsPaused)
			{
				newView.gameObject.SetActive(true);
			}

			SetRectTransformAnchors(m_CurrentView, 0f, 0f, 1f, 1f);
			if (forward)
			{
				SetRectTransformAnchors(newView, 1f, 0f, 2f, 1f);

				DORectTransformAnchors(m_CurrentView, -1f, 0f, 0f, 1f, 0.40f);
			}
			else
			{
				SetRectTransformAnchors(newView, -1f, 0f, 0f, 1f);

				DORectTransformAnchors(m_CurrentView, 1f, 0f, 2f, 1f, 0.40f);
			}
			// When the slide finishes, the old view is deactivated and replaced as current, then
			// navigation and input are turned back on.
			DORectTransformAnchors(newView, 0f, 0f, 1f, 1f, 0.40f).OnComplete(() =>
			{
				m_CurrentView.gameObject.SetActive(false);
				m_CurrentView = newView;
				EventSystem.current.sendNavigationEvents = true;
				m_AcceptInput = true;
			});
		}

		private void SetRectTransformAnchors(RectTransform target, float x1, float y1, float x2, float y2)
		{
			target.anchorMin = new Vector2(x1, y1);
			target.anchorMax = new Vector2(x2, y2);
		}

		/// <summary>
		/// SetUpdate(true) runs the tweens on unscaled time, so they still move while timeScale is
		/// 0. Both tweens share a duration, so the returned anchorMax tween finishing marks the end
		/// of the slide.
		/// </summary>
		private Tweener DORectTransformAnchors(RectTransform target, float x1, float y1, float x2, float y2, float duration)
		{
			target.DOAnchorMin(new Vector2(x1, y1), duration).SetUpdate(true).SetEase(Ease.InOutQuart);
			return target.DOAnchorMax(new Vector2(x2, y2), duration).SetUpdate(true).SetEase(Ease.InOutQuart);
		}
	}
}
