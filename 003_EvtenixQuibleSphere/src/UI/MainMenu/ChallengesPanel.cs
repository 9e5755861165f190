/*
 * Builds the main menu's challenge list and shows the selected challenge's name, difficulty and
 * description, with Play, Continue and Back buttons. OnInit wires the fixed buttons, clones one
 * challenge button per entry in m_ChallengeSettings.Challenges, then selects index 0. Each
 * selection re-reads the saved challenge record from ProgressManager to decide whether Continue is
 * shown, and then rebuilds the explicit controller navigation, which depends on that choice.
 * Starting or continuing writes the chosen index into m_ChallengeSettings before
 * MainMenu.LoadLevel is called.
 */
using Evtenix.QuibleSphere.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class ChallengesPanel : MainMenuPanel
    {
        [SerializeField]
        private ChallengeSettings m_ChallengeSettings = default;
        [SerializeField]
        private Button m_ContinueChallengeButton = default;
        [SerializeField]
        private Button m_PlayChallengeButton = default;
        [SerializeField]
        private Button m_BackButton = default;
        [SerializeField]
        private TextMeshProUGUI m_ChallengeNameLabel = default;
        [SerializeField]
        private TextMeshProUGUI m_ChallengeDifficultyLabel = default;
        [SerializeField]
        private TextMeshProUGUI m_ChallengeDescriptionLabel = default;
        [SerializeField]
        private ChallengeButton m_ChallengeButton = default;

        /// <summary>
        /// Label inside the Play button, found in InitButtons; its starting text is kept in
        /// m_OriginalPlayString and restored whenever Continue is hidden.
        /// </summary>
        private TextMeshProUGUI m_PlayButtonText;
        private string m_OriginalPlayString;

        private GameChallenge m_CurrentChallenge;
        /// <summary>
        /// Stays -1 until OnInit selects index 0; GetSelectable and SetupNavigation index
        /// m_ChallengeButtons with it.
        /// </summary>
        private int m_CurrentChallengeIndex = -1;
        /// <summary>
        /// Parallel to m_ChallengeSettings.Challenges: button i selects challenge i.
        /// </summary>
        private Button[] m_ChallengeButtons;

        protected override void OnInit()
        {
            InitButtons();
            CreateButtons();

            // Runs last because it writes m_PlayButtonText (set by InitButtons) and calls
            // SetupNavigation, which reads m_ChallengeButtons (filled by CreateButtons); it needs
            // at least one challenge in the settings.
            OnChallengeClicked(0);
        }

        private void InitButtons()
        {
            // The template stays hidden; CreateButtons instantiates visible clones of it under the
            // same parent.
            m_ChallengeButton.gameObject.SetActive(false);
            m_BackButton.onClick.AddListener(Dismiss);
            m_PlayChallengeButton.onClick.AddListener(OnClickPlayChallenge);
            m_ContinueChallengeButton.onClick.AddListener(OnClickContinueChallenge);

            m_PlayButtonText = m_PlayChallengeButton.GetComponentInChildren<TextMeshProUGUI>();
            m_OriginalPlayString = m_PlayButtonText.text;
        }

        private void OnClickContinueChallenge()
        {
            // Same CanSave condition that, with a matching saved ID and level, makes this button
            // visible in OnChallengeClicked.
            if (m_CurrentChallenge.CanSave)
            {
                GameProgress.ChallengeContinue info = ProgressManager.GetChallengeContinue();
                m_ChallengeSettings.CurrentChallengeIndex = m_CurrentChallengeIndex;
                // Loads the level stored in the saved record rather than LevelsToPlay[0], so play
                // resumes at the recorded level.
                MainMenu.LoadLevel(info.LevelIdentifier, true);
            }
        }

        private void OnClickPlayChallenge()
        {
            GameProgress.ChallengeContinue info = ProgressManager.GetChallengeContinue();

            // A non-blank LevelIdentifier means a run is recorded. A different ID warns that the
            // old run stops, the same ID warns that its progress is erased, and a blank identifier
            // starts at once; both dialogs use ConfirmClickPlayChallenge for Yes and nothing for
            // No.
            if (info.ChallengeID != m_CurrentChallenge.ID && !string.IsNullOrWhiteSpace(info.LevelIdentifier))
            {
                MainMenu.Dialog.ShowDialog("Notice!", "You're already doing a challenge. Starting this one will stop the old one!\nAre you sure you want to continue?",
                    "Yes", "No", ConfirmClickPlayChallenge, null);
            }
            else if (info.ChallengeID == m_CurrentChallenge.ID && !string.IsNullOrWhiteSpace(info.LevelIdentifier))
            {
                MainMenu.Dialog.ShowDialog("Notice!", "You're already doing this challenge. Starting this one will erase all your previous progress!\nAre you sure you want to continue?",
                    "Yes", "No", ConfirmClickPlayChallenge, null);
            }
            else
            {
                ConfirmClickPlayChallenge();
            }
        }

        private void ConfirmClickPlayChallenge()
        {
            m_ChallengeSettings.CurrentChallengeIndex = m_CurrentChallengeIndex;

            // Replaces the saved record with this challenge, a blank level identifier and zero
            // values, so by the checks in this panel no Continue is offered until a level
            // identifier is written again.
            ProgressManager.SetChallengeContinue(m_CurrentChallenge, string.Empty, 0f, 0);

            // A fresh start always begins with the first entry of LevelsToPlay.
            MainMenu.LoadLevel(m_CurrentChallenge.LevelsToPlay[0], true);
        }

        private void CreateButtons()
        {
            m_ChallengeButtons = new Button[m_ChallengeSettings.Challenges.Count];

            for (int i = 0; i < m_ChallengeSettings.Challenges.Count; i++)
            {
                // Copies the loop variable because a C# for loop shares one variable; capturing i
                // directly would leave every lambda with its final value, Challenges.Count.
                int index = i;

                GameChallenge challenge = m_ChallengeSettings.Challenges[i];
                ChallengeButton button = Instantiate(m_ChallengeButton, m_ChallengeButton.transform.parent);
                button.Init(challenge, () => { OnChallengeClicked(index); });
                button.gameObject.SetActive(true);
                m_ChallengeButtons[i] = button.ButtonComp;
            }
        }

        private void SetupNavigation()
        {
            // Manually setup the navigation to loop through the buttons.
            // Only one button got special treatment and that's the first button.
            // It needs a custom navigation.
            if (m_ChallengeButtons.Length == 1)
            {
                Navigation nav = m_ChallengeButtons[0].navigation;
                nav.selectOnUp = null;
                nav.selectOnDown = m_BackButton;
                nav.selectOnRight = m_ContinueChallengeButton.gameObject.activeSelf ? m_ContinueChallengeButton : m_PlayChallengeButton;
                nav.mode = Navigation.Mode.Explicit;
                m_ChallengeButtons[0].navigation = nav;
            }

            // Builds a vertical chain, e.g. with three buttons: 0 has no up and goes down to 1, 1
            // links to 0 and 2, and 2 goes up to 1 and down to Back.
            for (int i = 0; i < m_ChallengeButtons.Length; i++)
            {
                Navigation nav = m_ChallengeButtons[i].navigation;
                nav.mode = Navigation.Mode.Explicit;

                if (i == 0)
                {
                    nav.selectOnUp = null;
                    nav.selectOnDown = m_ChallengeButtons.Length > 1 ? m_ChallengeButtons[i + 1] : m_BackButton;
                }
                else if (i == m_ChallengeButtons.Length - 1)
                {
                    nav.selectOnDown = m_BackButton;
                    nav.selectOnUp = m_ChallengeButtons[i - 1];
                }
                else
                {
                    nav.selectOnDown = m_ChallengeButtons[i + 1];
                    nav.selectOnUp = m_ChallengeButtons[i - 1];
                }

                // Right leads to Continue when it is visible and otherwise to Play, which is why
                // navigation is rebuilt on every selection.
                nav.selectOnRight = m_ContinueChallengeButton.gameObject.activeSelf ? m_ContinueChallengeButton : m_PlayChallengeButton;

                m_ChallengeButtons[i].navigation = nav;
            }

            Navigation backNav = m_BackButton.navigation;
            backNav.mode = Navigation.Mode.Explicit;
            // Back goes up to the last challenge button, closing the loop at the bottom of the
            // list.
            backNav.selectOnUp = m_ChallengeButtons[m_ChallengeButtons.Length - 1];
            backNav.selectOnRight = m_ContinueChallengeButton.gameObject.activeSelf ? m_ContinueChallengeButton : m_PlayChallengeButton;
            m_BackButton.navigation = backNav;

            Navigation continueNav = m_ContinueChallengeButton.navigation;
            continueNav.mode = Navigation.Mode.Explicit;
            // Left returns to the button of the challenge currently shown, not always to the first
            // one.
            continueNav.selectOnLeft = m_ChallengeButtons[m_CurrentChallengeIndex];
            continueNav.selectOnRight = m_PlayChallengeButton;
            continueNav.selectOnDown = m_BackButton;
            m_ContinueChallengeButton.navigation = continueNav;

            Navigation playNav = m_PlayChallengeButton.navigation;
            playNav.mode = Navigation.Mode.Explicit;
            // Skips the hidden Continue button and goes straight to the selected challenge button.
            playNav.selectOnLeft = m_ContinueChallengeButton.gameObject.activeSelf ? m_ContinueChallengeButton : m_ChallengeButtons[m_CurrentChallengeIndex];
            playNav.selectOnDown = m_BackButton;
            m_PlayChallengeButton.navigation = playNav;
        }

        private void OnChallengeClicked(int index)
        {
            m_CurrentChallengeIndex = index;
            m_CurrentChallenge = m_ChallengeSettings.Challenges[index];

            m_ChallengeNameLabel.text = m_CurrentChallenge.ChallengeName;

            string difficulty = string.Empty;
            switch (m_CurrentChallenge.Difficulty)
            {
                case GameChallenge.DIFFICULTY_EASY:
                    difficulty = "Easy";
                    break;
                case GameChallenge.DIFFICULTY_NORMAL:
                    difficulty = "Normal";
                    break;
                case GameChallenge.DIFFICULTY_HARD:
                    difficulty = "Hard";
                    break;
                default:
                    // An unrecognised value is shown raw, e.g. 7 gives "UNKNOWN (7)".
                    difficulty = $"UNKNOWN ({m_CurrentChallenge.Difficulty})";
                    break;
            }

            m_ChallengeDifficultyLabel.text = "Difficulty: " + difficulty;

            string description = string.Empty;
            // The warning appears only for challenges that cannot be saved and span more than one
            // level; a single-level challenge gets none.
            if (!m_CurrentChallenge.CanSave && m_CurrentChallenge.LevelsToPlay.Length > 1)
            {
                description = "<b>You can not stop and continue this challenge later!</b>\n\n";
            }
            description += m_CurrentChallenge.LongDescription;

            GameProgress.ChallengeContinue info = ProgressManager.GetChallengeContinue();
            // Continue shows only when this challenge can save, is the one in the saved record,
            // and that record names a level.
            m_ContinueChallengeButton.gameObject.SetActive(m_CurrentChallenge.CanSave && info.ChallengeID == m_CurrentChallenge.ID && !string.IsNullOrWhiteSpace(info.LevelIdentifier));
            // While Continue is visible, Play restarts the run, so its label changes to "Start
            // Over".
            m_PlayButtonText.text = m_ContinueChallengeButton.gameObject.activeSelf ? "Start Over" : m_OriginalPlayString;

            m_ChallengeDescriptionLabel.text = description;

            // Runs after Continue's visibility is set, because the links built there depend on it.
            SetupNavigation();
        }

        public override Selectable GetSelectable()
        {
            return m_ChallengeButtons[m_CurrentChallengeIndex];
        }

        public override void OnChangedToController()
        {
            GetSelectable().Select();
        }

        public override void OnClickBack()
        {
            // While the dialog is open, Back moves selection to its No button and leaves this
            // panel open.
            if (MainMenu.Dialog.gameObject.activeSelf)
            {
                MainMenu.Dialog.NoButton.Select();
            }
            else
            {
                Dismiss();
            }
        }
    }
}
