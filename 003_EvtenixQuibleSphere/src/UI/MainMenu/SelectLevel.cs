/*
 * Builds the level selection panel. At initialisation it marks the first level in the list as
 * unlocked, then creates a button for each unlocked level from a hidden template and chains them
 * with vertical navigation that ends at the close button. The same pass also totals a progress
 * score over all levels. OnShow only sets the controller prompts, and both the close button and
 * back dismiss the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Evtenix.QuibleSphere.Managers.MainMenu;
using Evtenix.QuibleSphere.Managers;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class SelectLevel : MainMenuPanel
    {
        [SerializeField] private LevelList m_LevelList = null;
        [SerializeField] private LevelButton m_LevelButtonTemplate = null;
        [SerializeField] private Button m_CloseButton = null;

        private List<LevelButton> m_LevelButtons = new List<LevelButton>();

        public LevelButton LevelButtonTemplate
        {
            get { return m_LevelButtonTemplate; }
        }

        public Button CloseButton
        {
            get { return m_CloseButton; }
        }

        /// <summary>
        /// Goals met across unlocked levels, out of MaxProgress, which counts four per level
        /// whether or not the level is unlocked.
        /// </summary>
        public int CurrentProgress { get; private set; }
        public int MaxProgress { get; private set; }

        protected override void OnInit()
        {
            // Unlocks the first level before the buttons are built, so that level is recorded as
            // unlocked when SetupButtons reads its progress.
            ProgressManager.SetUnlocked(m_LevelList.Levels[0].LevelIdentifier, true);

            SetupButtons();
        }

        public override void OnShow()
        {
            GameInputManager.SetButtons(new ControllerDesignBinding("Play", InputLayout.ConfirmButton), new ControllerDesignBinding("Back", InputLayout.CancelButton));
        }

        private void SetupButtons()
        {
            MaxProgress = 0;
            CurrentProgress = 0;
            m_LevelButtonTemplate.gameObject.SetActive(false);

            for (int i = 0; i < m_LevelList.Levels.Count; i++)
            {
                LevelProgress levelProgress = ProgressManager.GetLevelProgress(m_LevelList.Levels[i].LevelIdentifier);
                // Four goals per level: finished, deaths, points and time. With three levels, two
                // of them unlocked and one of those finished with its deaths goal met, MaxProgress
                // is 12 and CurrentProgress is 2.
                MaxProgress += 4;

                if (levelProgress.Unlocked)
                {
                    if (levelProgress.Finished) CurrentProgress++;
                    if (levelProgress.GoalDeaths) CurrentProgress++;
                    if (levelProgress.GoalPoints) CurrentProgress++;
                    if (levelProgress.GoalTime) CurrentProgress++;

                    LevelButton levelButton = Instantiate(m_LevelButtonTemplate, m_LevelButtonTemplate.transform.parent);

                    // Passes i, the index in the full level list, so button indices skip locked
                    // levels.
                    levelButton.Init(i, m_LevelList.Levels[i].LevelName, levelProgress, MainMenu);
                    levelButton.gameObject.SetActive(true);
                    m_LevelButtons.Add(levelButton);
                }
            }

            // A single button has nothing above it and leads down to close; with more, each button
            // links to its neighbours and the last one leads down to close.
            if (m_LevelButtons.Count == 1)
            {
                Navigation navigation = m_LevelButtons[0].Button.navigation;
                navigation.selectOnUp = null;
                navigation.selectOnDown = m_CloseButton;
                m_LevelButtons[0].Button.navigation = navigation;
            }
            else if(m_LevelButtons.Count > 1)
            {
                for (int i = 0; i < m_LevelButtons.Count; i++)
                {
                    Navigation navigation = m_LevelButtons[i].Button.navigation;

                    // If it's the first button.
                    if (i == 0)
                    {
                        navigation.selectOnUp = null;
                        navigation.selectOnDown = m_LevelButtons[i + 1].Button;
                    }
                    // If it's the last button.
                    else if(i == m_LevelButtons.Count - 1)
                    {
                        navigation.selectOnDown = m_CloseButton;
                        navigation.selectOnUp = m_LevelButtons[i - 1].Button;
                    }
                    // If it's a middle button.
                    else
                    {
                        navigation.selectOnDown = m_LevelButtons[i + 1].Button;
                        navigation.selectOnUp = m_LevelButtons[i - 1].Button;
                    }

                    m_LevelButtons[i].Button.navigation = navigation;
                }
            }

            // Close is set to explicit navigation and leads up to the last level button, which
            // closes the loop started above.
            Navigation closeNavigation = m_CloseButton.navigation;
            closeNavigation.mode = Navigation.Mode.Explicit;
            closeNavigation.selectOnUp = m_LevelButtons[m_LevelButtons.Count - 1].Button;
            m_CloseButton.navigation = closeNavigation;

            m_CloseButton.onClick.AddListener(Dismiss);
        }

        public override void OnChangedToController()
        {
            GetSelectable().Select();
        }

        public override Selectable GetSelectable()
        {
            // The first unlocked level button is the controller's default target.
            return m_LevelButtons[0].Button;
        }

        public override void OnClickBack()
        {
            Dismiss();
        }
    }
}
