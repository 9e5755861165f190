/*
 * Runs a level in the playable game: it loads a campaign, challenge or exported custom level,
 * plays the start sequence, and handles winning, replaying, moving to the next level and returning
 * to the main menu. OnStartAsync picks the level and, in a challenge, the saved point to resume
 * from. OnLevelCreated sets the timer and applies challenge rules, and OnStartLevelAsync saves the
 * continue point and plays the intro tweens, whose completion spawns the player. OnPlayerWin
 * updates progress, stats and achievements and then either shows the end menu or moves straight
 * on. CurrentLevelIndex indexes m_LevelList in normal play and m_ChallengeLevels in a challenge,
 * where m_CurrentLevelIdentifier selects the level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using Evtenix.QuibleSphere.Managers;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Evtenix.QuibleSphere
{
	internal class RuntimeGameController : GameController
	{
		[SerializeField]
		private LevelList m_LevelList;
		[SerializeField]
		private SceneObject m_MainMenuScene;
		[SerializeField]
		private SceneObject m_GameUIScene;

		/// <summary>
		/// Name of the object list entry that is spawned in place of each checkpoint when a
		/// challenge forbids checkpoints.
		/// </summary>
		[SerializeField]
		private ObscuredString m_CheckpointReplacement = "blank_block";

		private LevelList.LevelItem m_CurrentLevel;
		private EventSystem m_ES;
		private CameraController m_CameraController;
		protected ObscuredBool m_DoingChallenge = false;
		private ObscuredString m_CurrentLevelIdentifier;

		private string[] m_ChallengeLevels;

		private void Awake()
		{
			// The UI scene is added only if it is not already loaded, so the game UI is never
			// duplicated.
			if (!SceneManager.GetSceneByName(m_GameUIScene).IsValid())
			{
				SceneManager.LoadScene(m_GameUIScene, LoadSceneMode.Additive);
			}

			UIManager.IsLevelEditor = false;
			PauseManager.IsLevelEditor = false;
		}

		protected override async Task OnStartAsync()
		{
			m_ES = EventSystem.current;
			m_CameraController = FindObjectOfType<CameraController>();

			GameInputManager.SetAxis(null);
			GameInputManager.SetButtons(null);
			GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);

			if (!LevelSettings.CustomLevel)
			{
				// We are doing a normal level.
				m_DoingChallenge = LevelSettings.ChallengeSettings.DoingChallenge;

				if (m_DoingChallenge)
				{
					HandlePlayTime = false;
					HandleDeaths = false;

					m_ChallengeLevels = LevelSettings.ChallengeSettings.CurrentChallenge.LevelsToPlay;

					GameProgress.ChallengeContinue challengeContinue = ProgressManager.GetChallengeContinue();

					bool foundContinue = false;
					// Resumes a saved challenge at the stored level, time and deaths; with no match
					// (for example an empty stored identifier), the challenge starts from its first
					// level.
					for (int i = 0; i < m_ChallengeLevels.Length; i++)
					{
						if (m_ChallengeLevels[i] == challengeContinue.LevelIdentifier)
						{
							foundContinue = true;

							CurrentLevelIndex = i;
							m_CurrentLevelIdentifier = challengeContinue.LevelIdentifier;
							PlayTime = challengeContinue.Time;
							Deaths = challengeContinue.Deaths;
							break;
						}
					}

					if (!foundContinue)
					{
						CurrentLevelIndex = 0;
						// Index 0 is read without a length check, so a challenge needs at least
						// one level.
						m_CurrentLevelIdentifier = m_ChallengeLevels[0];
					}

					m_CurrentLevel = GetLevel();

					LevelManager.LoadLevel(m_CurrentLevel.LevelFile);
				}
				else
				{
					CurrentLevelIndex = LevelSettings.LevelToLoad;
					m_CurrentLevel = GetLevel();

					LevelManager.LoadLevel(m_CurrentLevel.LevelFile);
				}
			}
			else
			{
				// Custom levels use their own name and ID as the level item and skip the progress
				// and challenge logic in later methods.
				Data.ExportedLevelData data = LevelManager.GetExportedLevelData(LevelSettings.CustomLevelToLoad);
				m_CurrentLevel = new LevelList.LevelItem(data.LevelName, LevelSettings.CustomLevelID.ToString());

				LevelManager.LoadExportedLevel(data);
			}

			StartLevel();
		}
		protected override void OnEnabled()
		{
			RuntimeUIManager.OnClickReplay += ReplayLevel;
			RuntimeUIManager.OnClickMainMenu += MainMenu;
			RuntimeUIManager.OnClickNextLevel += OnClickNextLevel;
		}
		protected override void OnDisabled()
		{
			RuntimeUIManager.OnClickReplay -= ReplayLevel;
			RuntimeUIManager.OnClickMainMenu -= MainMenu;
			RuntimeUIManager.OnClickNextLevel -= OnClickNextLevel;
		}

		protected override void OnUpdate()
		{
			if (m_DoingChallenge)
			{
				// Once the timer is at zero the condition stays true, so Die is called on every
				// frame until LevelTimer is set again.
				if (LevelSettings.ChallengeSettings.CurrentChallenge.OldSchool && LevelTimer <= 0.0f)
				{
					Player?.Die();
					LevelTimer = 0.0f;
				}
			}
		}

		/// <summary>
		/// Campaign levels are looked up by position in the full list, while challenge levels are
		/// looked up by identifier, because a challenge's list holds identifiers from that full
		/// list.
		/// </summary>
		private LevelList.LevelItem GetLevel()
		{
			if (!m_DoingChallenge)
			{
				return m_LevelList.GetLevel(CurrentLevelIndex);
			}
			else
			{
				return m_LevelList.GetLevel(m_CurrentLevelIdentifier);
			}
		}

		protected override void OnLevelCreated(Data.LevelData data)
		{
			// TotalTimer is copied into LevelTimer each time the level starts, including replays.
			TotalTimer = data.LevelTime;

			if (LevelSettings.ChallengeSettings.DoingChallenge)
			{
				AdaptLevelToChallenge(LevelSettings.ChallengeSettings.CurrentChallenge);
			}
		}
		private void AdaptLevelToChallenge(GameChallenge challenge)
		{
			if (challenge.NoCheckpoints)
			{
				// GetCheckpoints fills AllCheckpoints and has to run before the loop. Each
				// checkpoint is hidden and a replacement block is created with the same position
				// and rotation.
				GetCheckpoints();

				for (int i = 0; i < AllCheckpoints.Length; i++)
				{
					AllCheckpoints[i].gameObject.SetActive(false);
					LevelManager.CreateObject(LevelManager.ObjectList.GetObject(m_CheckpointReplacement), AllCheckpoints[i].transform.position, AllCheckpoints[i].transform.rotation, false);
				}
			}
		}

		protected override async Task OnStartLevelAsync()
		{
			if (!LevelSettings.CustomLevel)
			{
				if (!LevelSettings.ChallengeSettings.DoingChallenge)
				{
					ProgressManager.SetContinue(m_CurrentLevel.LevelIdentifier);
				}
				else if (LevelSettings.ChallengeSettings.CurrentChallenge.CanSave)
				{
					// The current time and deaths are stored so that resuming the challenge
					// restores them.
					ProgressManager.SetChallengeContinue(LevelSettings.ChallengeSettings.CurrentChallenge, m_CurrentLevel.LevelIdentifier, PlayTime, Deaths);
				}
			}

			m_ES.sendNavigationEvents = true;

			// The timer stays paused and the camera stays fixed on the spawn point while the intro
			// plays. StartPlayer undoes both.
			PauseTimer = true;
			m_CameraController.Target = null;
			m_CameraController.SetTargetPosition(Spawnpoint.transform.position);
			m_CameraController.transform.position = Spawnpoint.transform.position;

			LevelTimer = TotalTimer;

			Sequence start = DOTween.Sequence();

			// The sequence shows the level start UI, spawns the player when that finishes, then
			// fades in and raises the late start event. InvokeLevelStart fires immediately, while
			// the tweens are still running.
			start.Append(UI.LevelStart(CurrentLevelIndex, m_CurrentLevel.LevelName, LevelSettings.CustomLevelAuthor).OnComplete(() =>
			{
				StartPlayer();
			}));

			start.Append(UI.LevelFadeIn()).onComplete += InvokeLateLevelStart;

			InvokeLevelStart();
		}

		private void StartPlayer()
		{
			InitializeAllGameEntities();
			SpawnPlayer(Spawnpoint.transform.position);

			m_CameraController.Target = Player.transform;
			m_CameraController.SetFollowTarget(true);

			PauseTimer = false;
		}

		protected override void OnStopLevel()
		{
			m_CameraController.SetFollowTarget(false);
		}

		protected override void OnPlayerWin()
		{
			// With 10 campaign levels, index 9 counts as the last one. A custom level is forced to
			// count as last further down.
			bool lastLevel = !LevelSettings.ChallengeSettings.DoingChallenge ? (CurrentLevelIndex >= m_LevelList.Levels.Count - 1) : (CurrentLevelIndex >= m_ChallengeLevels.Length - 1);

			GameInputManager.SetAxis(null);
			GameInputManager.SetButtons(new ControllerDesignBinding("Confirm", InputLayout.ConfirmButton));

			bool wasFinished = true;

			if (!LevelSettings.CustomLevel)
			{
				LevelProgress levelProgress = ProgressManager.GetLevelProgress(m_CurrentLevel.LevelIdentifier);

				// A BestTime of -1 means no time has been recorded yet.
				if (levelProgress.BestTime == -1 || PlayTime < levelProgress.BestTime)
				{
					levelProgress.BestTime = PlayTime;
				}
				// A goal that has been earned stays earned. Each one is only checked while it is
				// still false.
				if (!levelProgress.GoalPoints)
				{
					levelProgress.GoalPoints = CurrentPoints <= 0;
				}

				if (!levelProgress.GoalTime)
				{
					levelProgress.GoalTime = LevelTimer > 0;
				}

				if (!levelProgress.GoalDeaths)
				{
					levelProgress.GoalDeaths = Deaths == 0;
				}

				// The earlier finished state is read before it is set, so the end menu can tell a
				// first completion from a repeat.
				wasFinished = levelProgress.Finished == true;
				levelProgress.Finished = true;
				ProgressManager.UpdateLevelProgress(m_CurrentLevel.LevelIdentifier, levelProgress);

				if (!lastLevel)
				{
					if (!m_DoingChallenge)
					{
						LevelList.LevelItem nextLevelItem = m_LevelList.Levels[CurrentLevelIndex + 1];
						ProgressManager.SetUnlocked(nextLevelItem.LevelIdentifier, true);
						ProgressManager.SetContinue(nextLevelItem.LevelIdentifier);
					}
					else if (m_DoingChallenge)
					{
						if (LevelSettings.ChallengeSettings.CurrentChallenge.CanSave)
						{
							string nextLevelID = m_ChallengeLevels[CurrentLevelIndex + 1];
							ProgressManager.SetChallengeContinue(LevelSettings.ChallengeSettings.CurrentChallenge, nextLevelID, PlayTime, Deaths);
						}
					}
				}
				else
				{
					if (!m_DoingChallenge)
					{
						ProgressManager.SetContinue(m_CurrentLevel.LevelIdentifier);
					}
					else
					{
						// Finishing a challenge saves an empty identifier with zero time and
						// deaths. OnStartAsync finds no match for it, so the next attempt starts
						// from the first level.
						ProgressManager.SetChallengeContinue(LevelSettings.ChallengeSettings.CurrentChallenge, "", 0, 0);
						ProgressManager.UpdateChallengeProgress(LevelSettings.ChallengeSettings.CurrentChallenge.ID, new ChallengeProgress(true, PlayTime, Deaths));
					}
				}
			}
			else
			{
				lastLevel = true;
			}

			// The end menu appears in every case except a challenge level that is not the last one
			// and whose challenge sets NoEndMenu. In that case the game goes straight to the next
			// level.
			if (!m_DoingChallenge || (m_DoingChallenge & lastLevel) || m_DoingChallenge && !lastLevel && !LevelSettings.ChallengeSettings.CurrentChallenge.NoEndMenu)
			{
				UI.EndMenu(PlayTime, Deaths, lastLevel, CurrentPoints <= 0, LevelTimer > 0, pickedUpPoints, totalPoints, m_DoingChallenge, wasFinished);
				if (m_DoingChallenge & lastLevel)
				{
					if (!string.IsNullOrWhiteSpace(LevelSettings.ChallengeSettings.CurrentChallenge.UnlockAchievement))
					{
						StatsManager.UnlockAchievement(LevelSettings.ChallengeSettings.CurrentChallenge.UnlockAchievement);
					}
				}
			}
			else
			{
				OnClickNextLevel();
			}

			if (pickedUpPoints > 0)
			{
				StatsManager.AddStats("STAT_POINTS_COLLECTED", pickedUpPoints);
			}

			if (Deaths > 0)
			{
				StatsManager.AddStats("STAT_DEATHS", Deaths);
			}

			if (!m_DoingChallenge)
			{
				// The indexes are zero-based, so index 4 is the fifth level. Because the finish
				// check comes last in the chain, a final level whose index is also a milestone
				// unlocks only the milestone.
				if (CurrentLevelIndex == 4)
				{
					StatsManager.UnlockAchievement("ACH_5_LEVELS");
				}
				else if (CurrentLevelIndex == 9)
				{
					StatsManager.UnlockAchievement("ACH_10_LEVELS");
				}
				else if (CurrentLevelIndex == 14)
				{
					StatsManager.UnlockAchievement("ACH_15_LEVELS");
				}
				else if (CurrentLevelIndex == 19)
				{
					StatsManager.UnlockAchievement("ACH_20_LEVELS");
				}
				else if (CurrentLevelIndex == 24)
				{
					StatsManager.UnlockAchievement("ACH_25_LEVELS");
				}
				else if (CurrentLevelIndex == 29)
				{
					StatsManager.UnlockAchievement("ACH_30_LEVELS");
				}
				else if (CurrentLevelIndex == 34)
				{
					StatsManager.UnlockAchievement("ACH_35_LEVELS");
				}
				else if (CurrentLevelIndex == m_LevelList.Levels.Count - 1)
				{
					StatsManager.UnlockAchievement("ACH_FINISH_GAME");
				}
			}
		}

		/// <summary>
		/// Stops the player's body and disables input, fades out, then hides the player and stops
		/// the level, and after 0.2 seconds restarts the same level index.
		/// </summary>
		public override void ReplayLevel()
		{
			Player.Controller.Rig.Sleep();
			Player.Controller.Rig.velocity = Vector3.zero;
			GameInputManager.SetAxis(null);
			GameInputManager.SetButtons(null);
			m_ES.sendNavigationEvents = false;

			Sequence replay = DOTween.Sequence();
			Tween fadeOut = UI.LevelFadeOut();
			fadeOut.onComplete += ReplayFadeOutCompleted;

			replay.Append(fadeOut);
			// SetUpdate(true) applies to the whole sequence and runs it on unscaled time, so the
			// sequence still plays when the time scale is zero.
			replay.AppendInterval(0.2f).SetUpdate(true).OnComplete(() =>
			{
				StartLevel();
			});
		}
		private void ReplayFadeOutCompleted()
		{
			System.GC.Collect();
			StopLevel();
			Player.gameObject.SetActive(false);
		}

		public override void MainMenu()
		{
			m_ES.sendNavigationEvents = false;
			GameInputManager.SetAxis(null);
			GameInputManager.SetButtons(null);

			Sequence mainMenu = DOTween.Sequence();
			Tween fadeOut = UI.LevelFadeOut();

			// LoadScene in single mode replaces the loaded scenes, the additive UI scene included.
			mainMenu.Append(fadeOut).SetUpdate(true).OnComplete(() =>
			{
				System.GC.Collect();
				StopLevel();

				SceneManager.LoadScene(m_MainMenuScene);
			});
		}

		/// <summary>
		/// Runs from the UI button or directly from OnPlayerWin. It follows the same fade-out
		/// sequence as ReplayLevel, but loads the next level before StartLevel runs.
		/// </summary>
		private void OnClickNextLevel()
		{
			m_ES.sendNavigationEvents = false;

			GameInputManager.SetAxis(null);
			GameInputManager.SetButtons(null);

			Sequence nextLevel = DOTween.Sequence();
			Tween fadeOut = UI.LevelFadeOut();
			fadeOut.onComplete += NextLevelFadeOutCompleted;

			nextLevel.Append(fadeOut);
			nextLevel.AppendInterval(0.2f).OnComplete(() =>
			{
				StartLevel();
			});
		}
		private void NextLevelFadeOutCompleted()
		{
			System.GC.Collect();
			StopLevel();

			Player.gameObject.SetActive(false);
			// The index is increased before the identifier lookup, so in a challenge the new index
			// must still fall within m_ChallengeLevels.
			CurrentLevelIndex++;
			if (m_DoingChallenge)
			{
				m_CurrentLevelIdentifier = m_ChallengeLevels[CurrentLevelIndex];
			}
			m_CurrentLevel = GetLevel();

			LevelManager.LoadLevel(m_CurrentLevel.LevelFile);
		}
	}
}
