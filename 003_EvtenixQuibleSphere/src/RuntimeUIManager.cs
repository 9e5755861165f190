/*
 * Runs the in-level UI's end-of-level flow. EndMenu records the results, fades out the main HUD
 * and slides a results box from above the screen to its centre, filling in time, deaths and goal
 * icons. Clicks on that box are passed on through static events that other code subscribes to.
 * LevelFadeOut then does either a plain fade or, after the last level of an unfinished run, a
 * longer closing sequence. Subscriptions follow the enable and disable hooks, and focus moves to a
 * fitting button when the player switches to a controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UImage = UnityEngine.UI.Image;
using Debug = UnityEngine.Debug;
using DOTween = DG.Tweening.DOTween;
using Evtenix.QuibleSphere.UI;
using Evtenix.HertzLib;

namespace Evtenix.QuibleSphere
{
    internal class RuntimeUIManager : UIManager, IUpdate
    {
        /// <summary>
        /// Shared signature for the three static end-menu events; they carry no arguments, so
        /// subscribers decide what replay, menu or next level means.
        /// </summary>
        public delegate void EndClickEvent();

        public static event EndClickEvent OnClickReplay;
        public static event EndClickEvent OnClickMainMenu;
        public static event EndClickEvent OnClickNextLevel;

        [SerializeField]
        private LevelSettings m_LevelSettings;

        #region Assigned
        [SerializeField]
        private GameObject m_EndMenu;
        [SerializeField]
        private UImage m_EndBackground;
        [SerializeField]
        private RectTransform m_EndBox;
        [SerializeField]
        private TextMeshProUGUI m_EndTimeText;
        [SerializeField]
        private TextMeshProUGUI m_EndDeathsText;
        [SerializeField]
        private Button m_EndReplayButton;
        [SerializeField]
        private Button m_EndMenuButton;
        [SerializeField]
        private Button m_EndNextButton;
        [SerializeField]
        private TextMeshProUGUI pointsGoalLabel;
        [SerializeField]
        private RawImage m_PointsGoalIcon;
        [SerializeField]
        private RawImage m_TimeGoalIcon;
        [SerializeField]
        private RawImage m_DeathsGoalIcon;
        [SerializeField]
        private SteamLeaderboards m_Leaderboards;
        [SerializeField]
        private GameObject m_EndCube;
        [SerializeField]
        private GameObject m_EndCamera;
        [SerializeField]
        private RectTransform m_VoteBox;
        [SerializeField]
        private Button m_VoteUpButton;
        [SerializeField]
        private Button m_VoteDownButton;
        [SerializeField]
        private Button m_SkipButton;
        #endregion

        protected const float END_DURATION = 0.5f;
        /// <summary>
        /// Set by DoEndMenu and read by LevelFadeOut; it is true only when the last level was
        /// reached without wasFinished, and that selects the long closing sequence.
        /// </summary>
        private bool m_DoEndGameScreen = false;

        private int points;
        private int maxPoints;

        /// <summary>
        /// Snapshot of the arguments to the latest EndMenu call, kept alongside the values that go
        /// straight to DoEndMenu.
        /// </summary>
        private float m_EndTime;
        private int m_EndDeaths;
        private bool m_EndLastLevel;
        private bool m_EndGotAllPoints;
        private bool m_EndFinishedOnTime;
        private bool m_EndDoingChallenge;
        private bool m_EndWasFinished;

        protected const Ease END_EASE = Ease.OutCubic;

        private TextMeshProUGUI m_MainMenuButtonText;

        /// <summary>
        /// Resets visibility so the HUD shows and both the end menu and the vote box start hidden;
        /// in the level editor the fader is hidden as well.
        /// </summary>
        void Start()
        {
            Main.gameObject.SetActive(true);
            m_EndMenu.SetActive(false);
            m_VoteBox.gameObject.SetActive(false);

            if (IsLevelEditor)
            {
                Fader.gameObject.SetActive(false);
            }

            // End buttons
            m_EndReplayButton.onClick.AddListener(delegate
            {
                // The popup tween is killed without completing only when a handler is attached, so
                // a running popup does not outlive the transition.
                if (OnClickReplay != null)
                {
                    m_MessagePopupTween?.Kill(false);
                }

                OnClickReplay();
            });

            m_EndMenuButton.onClick.AddListener(delegate
            {
                if (OnClickMainMenu != null)
                {
                    m_MessagePopupTween?.Kill(false);
                }

                OnClickMainMenu();
            });
            m_EndNextButton.onClick.AddListener(delegate
            {
                if (OnClickNextLevel != null)
                {
                    m_MessagePopupTween?.Kill(false);
                }

                OnClickNextLevel();
            });

            // Cached once so DoEndMenu can relabel the menu button for each outcome.
            m_MainMenuButtonText = m_EndMenuButton.GetComponentInChildren<TextMeshProUGUI>();

            m_Leaderboards.gameObject.SetActive(false);

            // Fixes the end box height at 280 units at start while keeping its width.
            m_EndBox.sizeDelta = new Vector2(m_EndBox.sizeDelta.x, 280);
        }

        /// <summary>
        /// Pairs with OnDisabled, which undoes each subscription made here, so a disabled manager
        /// gets no level-start calls or updates.
        /// </summary>
        protected override void OnEnabled()
        {
            GameController.OnLevelStarted += OnLevelStarted;

            UpdateManager.AddUpdate(this);
        }

        protected override void OnDisabled()
        {
            GameController.OnLevelStarted -= OnLevelStarted;

            UpdateManager.RemoveUpdate(this);
        }

        public void GameUpdate()
        {

        }

        /// <summary>
        /// A new level hides the cube and camera that DoEndMenu turns on for the results screen.
        /// </summary>
        private void OnLevelStarted(int levelIndex)
        {
            m_EndCube.SetActive(false);
            m_EndCamera.SetActive(false);
        }

        /// <summary>
        /// Only a switch to a controller changes focus. On the end screen it picks Next unless this
        /// was the last level, where Next is hidden. On the vote screen it picks the up-vote
        /// button. Other devices leave the selection alone.
        /// </summary>
        protected override void OnControllerChanged(InputDevice device)
        {
            switch (device)
            {
                case InputDevice.Controller:
                    switch (CurrentState)
                    {
                        case GameUIState.End:
                            if (!m_EndLastLevel)
                            {
                                m_EndNextButton.Select();
                            }
                            else
                            {
                                m_EndMenuButton.Select();
                            }

                            break;
                        case GameUIState.Vote:
                            m_VoteUpButton.Select();

                            break;
                    }

                    break;
            }
        }

        public override Tween LevelFadeOut()
        {
            if (!m_DoEndGameScreen)
            {
                // The end menu is turned off only when the fade completes, so it stays in place
                // beneath the fade.
                Tween tweener = DoFadeOut();
                tweener.onComplete += () =>
                {
                    m_EndMenu.SetActive(false);
                };

                return tweener;
            }
            else
            {
                // The message starts fully transparent so the sequence can fade it in.
                LevelNameText.text = "<size=50>Thanks for playing!</size>\n\n\n<size=40>Extra challenges now unlocked!</size>";
                LevelNameText.color = new Color(1, 1, 1, 0);
                LevelNameText.gameObject.SetActive(true);

                // Timeline: fade out, a 0.5 s pause, a 1 s fade-in of the message, a 4 s hold, a
                // 1.5 s fade-out and a 0.5 s pause, so the returned tween lasts 7.5 s plus the
                // fade-out's length.
                Sequence sequence = DOTween.Sequence();
                sequence.Append(DoFadeOut());
                sequence.AppendInterval(0.5f);
                sequence.Append(LevelNameText.DOFade(1f, 1f));
                sequence.AppendInterval(4f);
                sequence.Append(LevelNameText.DOFade(0, 1.5f));
                sequence.AppendInterval(0.5f);

                return sequence;
            }
        }

        public override void EndMenu(float time, int deaths, bool lastLevel, bool gotAllPoints, bool finishedOnTime, int points, int maxPoints, bool doingChallenge = false, bool wasFinished = false)
        {
            // The level editor never shows results, and nothing is stored.
            if (IsLevelEditor)
            {
                return;
            }

            m_EndTime = time;
            m_EndDeaths = deaths;
            m_EndLastLevel = lastLevel;
            m_EndGotAllPoints = gotAllPoints;
            m_EndFinishedOnTime = finishedOnTime;
            m_EndDoingChallenge = doingChallenge;
            m_EndWasFinished = wasFinished;

            this.points = points;
            this.maxPoints = maxPoints;

            DoEndMenu(time, deaths, lastLevel, gotAllPoints, finishedOnTime, doingChallenge, wasFinished, points, maxPoints);
        }

        private void DoEndMenu(float time, int deaths, bool lastLevel, bool gotAllPoints, bool finishedOnTime, bool doingChallenge, bool wasFinished, int points, int maxPoints)
        {
            // Replay is hidden for the game-ending last level and for challenges; nothing here
            // turns it back on.
            if ((lastLevel && !wasFinished) || doingChallenge)
            {
                m_EndReplayButton.gameObject.SetActive(false);
            }

            m_EndCube.SetActive(true);
            m_EndCamera.SetActive(true);

            m_DoEndGameScreen = lastLevel && !wasFinished;

            Vector3 eulers = m_EndCube.transform.eulerAngles;
            // Gives the cube a new random yaw each time; integer Random.Range excludes the
            // maximum, so values run from 0 to 359.
            eulers.y = Random.Range(0, 360);
            m_EndCube.transform.eulerAngles = eulers;

            pointsGoalLabel.text = string.Format("Got all points\n{0}/{1}", points, maxPoints);

            m_PointsGoalIcon.color = gotAllPoints ? Color.white : Color.black;
            m_TimeGoalIcon.color = finishedOnTime ? Color.white : Color.black;
            // The deaths icon is lit only at zero deaths; for example, one death shows it black.
            m_DeathsGoalIcon.color = deaths > 0 ? Color.black : Color.white;

            CurrentState = GameUIState.End;
            // The HUD fades over END_DURATION and is deactivated only afterwards, so it stays
            // visible while fading.
            Main.DOFade(0, END_DURATION).OnComplete(() =>
            {
                Main.gameObject.SetActive(false);
            });

            m_EndMenu.SetActive(true);
            m_EndBox.gameObject.SetActive(true);
            m_EndBackground.color = new Color(0, 0, 0, 0);
            m_EndBackground.DOFade(0.8f, END_DURATION);

            // Anchoring the box to the top edge with its pivot at its bottom places it just above
            // the screen. Tweening anchors, pivot and position to the centre over 0.5 s with
            // OutCubic slides it into the middle.
            m_EndBox.anchorMin = new Vector2(0.5f, 1.0f);
            m_EndBox.anchorMax = new Vector2(0.5f, 1.0f);
            m_EndBox.pivot = new Vector2(0.5f, 0.0f);
            m_EndBox.anchoredPosition = new Vector2(0, 0);
            m_EndBox.DOAnchorMin(new Vector2(0.5f, 0.5f), END_DURATION).SetEase(END_EASE);
            m_EndBox.DOAnchorMax(new Vector2(0.5f, 0.5f), END_DURATION).SetEase(END_EASE);
            m_EndBox.DOPivot(new Vector2(0.5f, 0.5f), END_DURATION).SetEase(END_EASE);
            m_EndBox.DOAnchorPos(new Vector2(0, 0), END_DURATION).SetEase(END_EASE);

            // The first two parts returned by GetTimeText are joined with a dot.
            string[] timeText = GetTimeText(time);
            m_EndTimeText.text = timeText[0] + "." + timeText[1];
            m_EndDeathsText.text = deaths.ToString();
            m_EndNextButton.gameObject.SetActive(!lastLevel);

            // Label precedence: on the last level a challenge gives "Finish Challenge", an
            // unfinished run gives "Finish Game", and anything else gives "Main Menu". For
            // example, lastLevel true, doingChallenge false and wasFinished true give "Main Menu".
            m_MainMenuButtonText.text = (lastLevel && doingChallenge) ? "Finish Challenge" : ((lastLevel && !wasFinished) ? "Finish Game" : "Main Menu");

            // Applies the same focus rule as OnControllerChanged straight away when a controller
            // is already in use.
            if (GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                if (!lastLevel)
                {
                    m_EndNextButton.Select();
                }
                else
                {
                    m_EndMenuButton.Select();
                }
            }
        }
    }
}
