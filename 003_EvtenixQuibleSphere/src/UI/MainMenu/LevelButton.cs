/*
 * Shows one level entry in the main menu: its number, its name and three goal icons, and loads
 * that level when clicked. Init has to run before the button works, because it fetches the Button
 * component and attaches the click handler.
 */
using Evtenix.QuibleSphere.Managers.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    [RequireComponent(typeof(Button))]
    internal class LevelButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_LevelIndexText = null;
        [SerializeField] private TextMeshProUGUI m_LevelNameText = null;
        [SerializeField] private Image m_PointsGoalIcon = null;
        [SerializeField] private Image m_TimeGoalIcon = null;
        [SerializeField] private Image m_DeathsGoalIcon = null;

        /// <summary>
        /// Stays null until Init has run.
        /// </summary>
        public Button Button { get; private set; }

        private int m_LevelIndex = 0;
        private MainMenuManager m_MainMenu = null;

        public void Init(int levelIndex, string levelName, LevelProgress progress, MainMenuManager mainMenu)
        {
            m_LevelIndex = levelIndex;
            // The displayed number is one-based, so index 0 shows as "1".
            m_LevelIndexText.text = (levelIndex + 1).ToString();
            m_LevelNameText.text = levelName;
            m_MainMenu = mainMenu;

            UpdateButton(progress);

            Button = GetComponent<Button>();

            Button.onClick.AddListener(OnClick);
        }

        private void UpdateButton(LevelProgress progress)
        {
            // White marks a goal as reached and black as not yet reached, for points, time and
            // deaths alike.
            m_PointsGoalIcon.color = (progress.GoalPoints == true ? Color.white : Color.black);
            m_TimeGoalIcon.color = (progress.GoalTime == true ? Color.white : Color.black);
            m_DeathsGoalIcon.color = (progress.GoalDeaths == true ? Color.white : Color.black);
        }

        private void OnClick()
        {
            // The stored zero-based index goes to the main menu, along with false as the second
            // argument.
            m_MainMenu.LoadLevel(m_LevelIndex, false);
        }
    }
}
