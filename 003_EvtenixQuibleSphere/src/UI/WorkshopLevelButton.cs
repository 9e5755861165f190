/*
 * Displays one level entry with its title and description, and stores the author and path that
 * loading needs. After Init wires the click, OnClick loads the level through MainMenuManager, but
 * only while isClickable is true. A progress bar is shown or hidden and filled by moving its right
 * anchor. An implicit conversion lets the entry be used wherever a Button is expected.
 */
using Evtenix.QuibleSphere.Managers.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
    [RequireComponent(typeof(Button))]
    internal class WorkshopLevelButton : MonoBehaviour
    {
        [SerializeField]
        private Image m_IconImage = default;
        [SerializeField]
        private TextMeshProUGUI m_ItemName = default;
        [SerializeField]
        private TextMeshProUGUI m_ItemDescription = default;
        [SerializeField]
        private Button m_ActionButton = default;
        [SerializeField]
        private Button m_SecondActionButton = default;
        [SerializeField]
        private Image m_ActionIcon = default;
        [SerializeField]
        private Image m_SecondActionIcon = default;
        [SerializeField]
        private RectTransform progressBar = default;
        [SerializeField]
        private Sprite m_DownloadIcon = default;
        [SerializeField]
        private Sprite m_DeleteIcon = default;
        [SerializeField]
        private Sprite m_CheckmarkIcon = default;
        [SerializeField]
        private Sprite m_InfoIcon = default;

        public Image IconImage
        {
            get { return m_IconImage; }
        }
        public string LevelPath { get; private set; }
        public Button ButtonComp
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so a destroyed Button
                // is fetched again; RequireComponent keeps a Button on this object.
                if (!m_ButtonComp)
                {
                    m_ButtonComp = GetComponent<Button>();
                }

                return m_ButtonComp;
            }
        }
        /// <summary>
        /// Only the x value moves the right edge of the bar, so values are expected in the range 0
        /// to 1. For example, 0.5 fills half the width. The y anchor keeps its value.
        /// </summary>
        public float DownloadProgress
        {
            set { progressBar.anchorMax = new Vector2(value, progressBar.anchorMax.y); }
        }
        public bool ShowProgress
        {
            get { return progressBar.gameObject.activeSelf; }
            // Toggles only the bar's own object; the getter reports activeSelf, which stays true
            // even when a parent is inactive.
            set { progressBar.gameObject.SetActive(value); }
        }

        private bool m_LoadedIcon = false;

        /// <summary>
        /// Defaults to false, so clicks do nothing until it is set true.
        /// </summary>
        public bool isClickable;
        private bool isDownloading = false;
        private string m_LevelAuthor;

        private Button m_ButtonComp = default;

        public const byte DOWNLOAD_TYPE = 0;
        public const byte DELETE_TYPE = 1;
        public const byte CHECKMARK_TYPE = 2;
        private WorkshopType m_WorkshopType = default;

        public enum WorkshopType { Subscribed, MyLevels, Browse, }

        public void Init()
        {
            // Each call adds another listener, so calling it twice would load the level twice per
            // click.
            ButtonComp.onClick.AddListener(OnClick);
        }

        public void SetupSimple(string title, string description, string author, string path)
        {
            m_ItemName.text = title;
            m_ItemDescription.text = description;
            m_LevelAuthor = author;
            // Author and path are kept for OnClick, which passes them to LoadCustomLevel.
            LevelPath = path;
        }

        public void OnClick()
        {
            if (!isClickable)
            {
                return;
            }

            // Hands the stored path and author to the main menu manager, which does the loading.
            MainMenuManager.Instance.LoadCustomLevel(LevelPath, m_LevelAuthor);
        }

        public void OnActionClicked()
        {
        }

        public void OnSecondActionClick()
        {
        }

        public static implicit operator Button(WorkshopLevelButton button)
        {
            // Returns the cached Button; converting a null instance throws a
            // NullReferenceException.
            return button.ButtonComp;
        }
    }
}
