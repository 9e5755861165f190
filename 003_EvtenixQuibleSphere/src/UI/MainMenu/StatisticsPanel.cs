/*
 * Runs the main menu statistics panel, which has two tabs, achievements and stats, switched by a
 * toolbar. On first init it clones a hidden achievement box and a hidden stat box template, once
 * per achievement and once per stat, and uses the achievement counts to work out overall game
 * progress. Switching tabs shows one list, hides the other and rewires controller navigation.
 * While enabled it is registered for per-frame updates, so a controller D-pad can switch tabs.
 * Both lists are built only once; later visits only toggle their visibility.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.HertzLib.UI;
using Evtenix.QuibleSphere.Managers;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class StatisticsPanel : MainMenuPanel, IUpdate
    {
        /// <summary>
        /// Only achievements that have an entry here get a progress object; all others get null.
        /// </summary>
        [SerializeField] private AchievementBox.AchievementProgress[] m_ProgressAchievements = new AchievementBox.AchievementProgress[0];

        [SerializeField] private ChallengeSettings m_ChallengeSettings = null;
        [SerializeField] private AchievementBox m_AchievementBox;
        [SerializeField] private StatBox m_StatBox;
        [SerializeField] private TextMeshProUGUI m_ProgressText;
        [SerializeField] private Image m_ProgressBar;
        [SerializeField] private Toolbar m_Toolbar;
        [SerializeField] private RectTransform m_LoadingCircle;
        [SerializeField] private TextMeshProUGUI m_FailText;
        [SerializeField] private Button m_BackButton;

        [Space]
        [SerializeField] private AchievementSettings m_AchievementSettings;

        /// <summary>
        /// Guards that keep each list from being built twice.
        /// </summary>
        private ObscuredBool m_LoadedAchievements = false;
        private ObscuredBool m_LoadedStats = false;

        /// <summary>
        /// Kept as Selectable so they can be handed straight to the navigation helper and selected.
        /// </summary>
        private List<Selectable> m_AchievementBoxes = new List<Selectable>();
        private List<Selectable> m_StatBoxes = new List<Selectable>();

        /// <summary>
        /// Both leave out ACH_100_FINISH_GAME, because that achievement is unlocked from the
        /// progress they feed into.
        /// </summary>
        private ObscuredInt m_TotalAchievements;
        private ObscuredInt m_CurrentAchievementProgress;

        private Tween m_LoadingTween;

        /// <summary>
        /// Registration follows the enabled state, so GameUpdate only runs while the panel is
        /// active.
        /// </summary>
        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
        }

        protected override void OnInit()
        {
            // Setup the UI first.
            SetupUI();

            // Both lists are built here first; LoadStats runs last and hides the achievements,
            // then LoadItems shows whichever tab the toolbar is on.
            LoadAchievements();
            LoadStats();
            LoadItems();

            // Has to follow LoadAchievements, which fills the achievement totals used here.
            CalculateProgress();

            // Applies the current tab's visibility and back-button navigation once, without
            // waiting for a toolbar change.
            OnCategoryChanged(m_Toolbar.Value);
        }

        public override void OnShow()
        {
            GameInputManager.SetAxis(new ControllerDesignBinding("Prev. Tab", Evtenix.GoldUtility.ControllerButton.DPadLeft),
                 new ControllerDesignBinding("Next Tab", Evtenix.GoldUtility.ControllerButton.DPadRight));

            GameInputManager.SetButtons(new ControllerDesignBinding("Back", Evtenix.GoldUtility.ControllerButton.B));
        }

        /// <summary>
        /// Axis -1 picks the achievements tab and +1 picks the stats tab; keyboard and mouse input
        /// does nothing here.
        /// </summary>
        public void GameUpdate()
        {
            if (GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                if (GameInputManager.GetAxisRaw("UI Change Tab") == -1)
                {
                    m_Toolbar.Value = 0;
                }

                if (GameInputManager.GetAxisRaw("UI Change Tab") == 1)
                {
                    m_Toolbar.Value = 1;
                }
            }
        }

        /// <summary>
        /// Both templates are hidden, so only their clones ever show.
        /// </summary>
        private void SetupUI()
        {
            m_AchievementBox.gameObject.SetActive(false);
            m_StatBox.gameObject.SetActive(false);

            m_Toolbar.OnValueChanged.AddListener(OnCategoryChanged);

            m_LoadingCircle.gameObject.SetActive(false);
            m_FailText.gameObject.SetActive(false);

            // Navigation is set in the achievement load function.
            m_BackButton.onClick.AddListener(Dismiss);
        }

        /// <summary>
        /// Each challenge adds 1 to the maximum and 1 to the current count if finished. For
        /// example, level progress 15 of 30, 2 of 5 challenges finished and 4 of 10 achievements
        /// unlocked gives 21 / 45 = 0.467, shown as "47%".
        /// </summary>
        private void CalculateProgress()
        {
            int maxProgress = MainMenu.SelectLevel.MaxProgress;
            int currentAmount = MainMenu.SelectLevel.CurrentProgress;

            for (int i = 0; i < m_ChallengeSettings.Challenges.Count; i++)
            {
                maxProgress++;
                if (ProgressManager.GetChallengeProgress(m_ChallengeSettings.Challenges[i].ID).Finished)
                {
                    currentAmount++;
                }
            }

            maxProgress += m_TotalAchievements;
            currentAmount += m_CurrentAchievementProgress;

            float value = (float)currentAmount / maxProgress;

            m_ProgressText.text = "Game Progress: " + (value * 100).ToString("F0") + "%";
            m_ProgressBar.fillAmount = value;

            // Reaching the full value unlocks the finish-game achievement.
            if (value >= 1)
            {
                StatsManager.UnlockAchievement("ACH_100_FINISH_GAME");
            }
        }

        /// <summary>
        /// Values other than 0 or 1 load nothing.
        /// </summary>
        public void LoadItems()
        {
            // Hide these to indicate that it's refreshing the list.
            m_LoadingCircle.gameObject.SetActive(false);
            m_FailText.gameObject.SetActive(false);

            // Achievements.
            if (m_Toolbar.Value == 0)
            {
                LoadAchievements();
            }
            // Stats.
            else if (m_Toolbar.Value == 1)
            {
                LoadStats();
            }
        }

        /// <summary>
        /// Only boxes that already exist are toggled, so on the first call this falls through to
        /// building them.
        /// </summary>
        private void LoadAchievements()
        {
            // If we have loaded achievements, show them.
            if (m_AchievementBoxes.Count > 0)
            {
                m_AchievementBoxes.ForEach(b => b.gameObject.SetActive(true));
            }

            // If we have loaded stats, hide them.
            if (m_StatBoxes.Count > 0)
            {
                m_StatBoxes.ForEach(b => b.gameObject.SetActive(false));
            }

            LoadOfflineAchievements();
        }

        private void LoadOfflineAchievements()
        {
            // Only load the achievements once.
            if (!m_LoadedAchievements)
            {
                // OrderBy is stable and false sorts before true, so unlocked achievements come
                // first and keep their settings order within each group.
                IOrderedEnumerable<AchievementSettings.AchievementEntry> achievements = m_AchievementSettings.Achievements.OrderBy(a => !ProgressManager.IsAchievementUnlocked(a.AchievementID));

                // The query is lazy, so Count() and ElementAt() run the sort again on every step;
                // IsAchievementUnlocked is called O(n²) times.
                for (int i = 0; i < achievements.Count(); i++)
                {
                    AchievementSettings.AchievementEntry entry = achievements.ElementAt(i);

                    // Clones go under the template's parent, so they take part in its layout.
                    AchievementBox box = Instantiate(m_AchievementBox, m_AchievementBox.transform.parent);
                    bool unlocked = ProgressManager.IsAchievementUnlocked(entry.AchievementID);

                    // Skipping the finish-game achievement keeps it from counting towards the
                    // progress that unlocks it.
                    if (entry.AchievementID != "ACH_100_FINISH_GAME")
                    {
                        m_TotalAchievements++;

                        // Add to number of unlocked achievements.
                        if (unlocked)
                        {
                            m_CurrentAchievementProgress++;
                        }
                    }

                    // Initialize the achievement.
                    box.Init(entry.Name, entry.Description, unlocked, IsSecret(entry.AchievementID), GetAchievementProgress(entry.AchievementID), GetIcon(entry.AchievementID, unlocked));
                    box.gameObject.SetActive(true);

                    // Add it to the list of achievements.
                    m_AchievementBoxes.Add(box);
                }

                m_LoadedAchievements = true;

                // The navigation helper receives the back button together with the list.
                UIManager.CreateVerticalNavigation(m_AchievementBoxes, m_BackButton);
            }
        }

        /// <summary>
        /// Both lookups scan by ID and return the first match; an unknown ID gives false here and
        /// null from the icon lookup.
        /// </summary>
        private bool IsSecret(string id)
        {
            for (int i = 0; i < m_AchievementSettings.Achievements.Length; i++)
            {
                if (m_AchievementSettings.Achievements[i].AchievementID == id)
                {
                    return m_AchievementSettings.Achievements[i].IsSecret;
                }
            }

            return false;
        }

        private AchievementBox.AchievementProgress GetAchievementProgress(string id)
        {
            for (int i = 0; i < m_ProgressAchievements.Length; i++)
            {
                if (m_ProgressAchievements[i].AchievementID == id)
                {
                    return m_ProgressAchievements[i];
                }
            }

            return null;
        }

        private Sprite GetIcon(string id, bool unlocked)
        {
            for (int i = 0; i < m_AchievementSettings.Achievements.Length; i++)
            {
                if (m_AchievementSettings.Achievements[i].AchievementID == id)
                {
                    if (unlocked == false)
                    {
                        return m_AchievementSettings.Achievements[i].LockedIcon;
                    }
                    else
                    {
                        return m_AchievementSettings.Achievements[i].UnlockedIcon;
                    }
                }
            }
           
            return null;
        }

        /// <summary>
        /// Toggles visibility before the load check, so it also just swaps tabs once the stats
        /// exist.
        /// </summary>
        private void LoadStats()
        {
            // Hide the achievements.
            m_AchievementBoxes.ForEach(b => b.gameObject.SetActive(false));
            m_StatBoxes.ForEach(b => b.gameObject.SetActive(true));

            if (!m_LoadedStats)
            {
                // Totals are read once, when the stat boxes are built, and are not refreshed on
                // later visits.
                StatBox pointsCollected = GetStatBox();
                pointsCollected.Init("Total Collected Points:", StatsManager.GetInt("STAT_POINTS_COLLECTED"));
                m_StatBoxes.Add(pointsCollected);

                StatBox deathCount = GetStatBox();
                deathCount.Init("Total Deaths:", StatsManager.GetInt("STAT_DEATHS"));
                m_StatBoxes.Add(deathCount);

                m_LoadedStats = true;

                UIManager.CreateVerticalNavigation(m_StatBoxes, m_BackButton);
            }
        }

        private int SortAchievement(AchievementBox box1, AchievementBox box2)
        {
            return box1.IsUnlocked.CompareTo(box2.IsUnlocked);
        }

        /// <summary>
        /// Pressing up on the back button goes to the last item of the visible list; with an empty
        /// list the back button gets no navigation at all.
        /// </summary>
        private void SetCloseButtonNavigation(List<Selectable> targetList)
        {
            if (targetList.Count > 0)
            {
                Navigation navigation = m_BackButton.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = targetList[targetList.Count - 1];
                m_BackButton.navigation = navigation;
            }
            else
            {
                m_BackButton.navigation = new Navigation() { mode = Navigation.Mode.None };
            }
        }

        /// <summary>
        /// Clones the hidden template under the same parent and makes the clone visible.
        /// </summary>
        private StatBox GetStatBox()
        {
            StatBox box = Instantiate(m_StatBox, m_StatBox.transform.parent);
            box.gameObject.SetActive(true);

            return box;
        }

        private void OnCategoryChanged(int value)
        {
            LoadItems();

            if (value == 0)
            {
                SetCloseButtonNavigation(m_AchievementBoxes);
                if (GameInputManager.CurrentDevice == InputDevice.Controller)
                {
                    // With a controller, focus moves to the first item unless the back button
                    // already has it, so going back stays one press away.
                    if (EventSystem.current.currentSelectedGameObject != m_BackButton.gameObject && m_AchievementBoxes.Count > 0)
                    {
                        m_AchievementBoxes[0].Select();
                    }
                }
            }
            else if (value == 1)
            {
                SetCloseButtonNavigation(m_StatBoxes);
                if (GameInputManager.CurrentDevice == InputDevice.Controller)
                {
                    if (EventSystem.current.currentSelectedGameObject != m_BackButton.gameObject && m_StatBoxes.Count > 0)
                    {
                        m_StatBoxes[0].Select();
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the back button when the current tab has no items or the toolbar value is
        /// neither 0 nor 1.
        /// </summary>
        public override Selectable GetSelectable()
        {
            if (m_Toolbar.Value == 0)
            {
                if (m_AchievementBoxes.Count > 0)
                {
                    return m_AchievementBoxes[0];
                }
            }
            else if (m_Toolbar.Value == 1)
            {
                if (m_StatBoxes.Count > 0)
                {
                    return m_StatBoxes[0];
                }
            }

            return m_BackButton;
        }

        public override void OnChangedToController()
        {
            GetSelectable().Select();
        }

        public override void OnClickBack()
        {
            Dismiss();
        }

        private void StartLoading()
        {
            m_FailText.gameObject.SetActive(false);
            m_LoadingCircle.gameObject.SetActive(true);

            // Rotates the circle 360 degrees a second, looping forever at constant speed;
            // SetUpdate(true) makes it ignore time scale.
            m_LoadingTween = m_LoadingCircle.transform.DORotate(new Vector3(0, 0, 360), 1, RotateMode.LocalAxisAdd)
                .SetUpdate(true).SetLoops(-1).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Kills the tween but leaves the circle visible.
        /// </summary>
        private void StopLoading()
        {
            m_LoadingTween?.Kill();
            m_LoadingTween = null;
        }
    }
}
