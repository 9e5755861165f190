/*
 * Drives the custom levels panel of the main menu. It lists level files read through LevelManager
 * as buttons cloned from a hidden template and recycled through a pool, and it maps controller
 * tab, page and action input onto those buttons. OnInit runs through MainMenuPanel.Init to show
 * the offline box, make sure the custom levels directory exists and wire the toolbar and back
 * buttons. OnShow sets the controller prompts and fills the list. While the panel is enabled,
 * UpdateManager polls GameUpdate, and disabling the panel returns every button to the pool so the
 * next OnShow starts from an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.HertzLib.UI;
using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.Managers.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class CustomLevels : MainMenuPanel, IUpdate
    {
        [SerializeField]
        private int m_ItemsPerPage = 20;

        [SerializeField] private GameObject m_SteamBox = null;
        [SerializeField] private Toolbar m_Toolbar = null;
        [SerializeField] private WorkshopLevelButton m_WorkshopButton = null;
        [SerializeField] private TextMeshProUGUI m_SteamErrorText = null;
        [SerializeField] private RectTransform m_LoadingCircle = null;
        [SerializeField] private TextMeshProUGUI m_PageText = null;
        [SerializeField] private Button m_PreviousPageButton = null;
        [SerializeField] private Button m_NextPageButton = null;
        [SerializeField] private Button m_BackButton = null;
        [SerializeField] private GameObject m_NonSteamBox = null;
        [SerializeField] private WorkshopLevelButton m_NonSteamWorkshopButton = null;
        [SerializeField] private Button m_NonSteamBackButton = null;
        [SerializeField] private TextMeshProUGUI m_NoLevelsText = null;
        [SerializeField] private GameObject m_InfoBox = null;
        [SerializeField] private Image m_InfoBoxPreviewImage = null;
        [SerializeField] private TextMeshProUGUI m_InfoBoxHeader = null;
        [SerializeField] private TextMeshProUGUI m_InfoBoxAuthor = null;
        [SerializeField] private TextMeshProUGUI m_InfoBoxDescription = null;
        [SerializeField] private Button m_InfoBoxCloseButton = null;

        private bool gotSubscribedLevels;
        private bool gotMyLevels;
        private bool gotBrowseLevels;

        /// <summary>
        /// Latches that make a held tab or page axis act once; each is cleared only after its axis
        /// reads exactly zero again.
        /// </summary>
        private bool changedTab;
        private bool changedPage;

        /// <summary>
        /// Hidden buttons kept for reuse; GetLevelButton takes from the front of this list before
        /// it clones a new one.
        /// </summary>
        private List<WorkshopLevelButton> m_PooledButtons = new List<WorkshopLevelButton>();
        /// <summary>
        /// Buttons currently shown, in the order they were handed out; element 0 is the one a
        /// controller selects first.
        /// </summary>
        private List<WorkshopLevelButton> activeButtons = new List<WorkshopLevelButton>();

        /// <summary>
        /// One-based page index; the page buttons stop at 1 and at maxPages.
        /// </summary>
        private int currentPage = 1;
        private int maxPages;

        private int subscribedLevelsPage = 1;
        private int subscribedMaxPages;

        private int myLevelsPage = 1;
        private int myLevelsMaxPages;

        private int browseLevelsPage = 1;
        private int browseLevelsMaxPages;

        private List<ulong> unSubscribedLevels = new List<ulong>();
        private List<ulong> removedLevels = new List<ulong>();

        private int subscribedTotalResults;
        private int myLevelsTotalResults;
        private int browseLevelsTotalResults;

        /// <summary>
        /// Set whenever a controller shortcut acts on a button, so GetLastSelected can put focus
        /// back on it afterwards.
        /// </summary>
        private WorkshopLevelButton lastSelectedButton;

        /// <summary>
        /// These values are compared with m_Toolbar.Value, so they must match the order of the
        /// toolbar's options.
        /// </summary>
        private const int SUBSCRIBED_LEVELS = 0;
        private const int MY_LEVELS = 1;
        private const int BROWSE_LEVELS = 2;

        /// <summary>
        /// Handle for the endless spin started by StartLoadingCircle, so StopLoadingCircle can kill
        /// it.
        /// </summary>
        private Tween loadingCircleTween;

        protected override void OnInit()
        {
            // The offline box starts visible and the Steam box hidden; offline levels fill buttons
            // under the offline template's parent.
            m_SteamBox.SetActive(false);
            m_NonSteamBox.SetActive(true);

            // Created up front so that later reads of this directory find it even on a first run.
            if (!Directory.Exists(LevelManager.CustomLevelsDirectory))
            {
                Directory.CreateDirectory(LevelManager.CustomLevelsDirectory);
            }

            m_SteamErrorText.gameObject.SetActive(false);
            m_LoadingCircle.gameObject.SetActive(false);

            SetupButtons();

            // Every tab starts again from its first page after initialisation.
            subscribedLevelsPage = 1;
            myLevelsPage = 1;
            browseLevelsPage = 1;
        }

        private void OnEnable()
        {
            // Registering here and removing in OnDisable means GameUpdate is polled only while the
            // panel is active.
            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);

            // Hides and pools every listed button so that a later OnShow does not add duplicates
            // on top of old entries.
            PoolAllButtons();
        }

        private void SetupButtons()
        {
            m_Toolbar.OnValueChanged.AddListener(OnToolbarChangedAsync);

            // Both templates stay hidden; only their clones are shown as list entries.
            m_WorkshopButton.gameObject.SetActive(false);
            m_NonSteamWorkshopButton.gameObject.SetActive(false);

            m_BackButton.onClick.AddListener(Dismiss);
            m_NonSteamBackButton.onClick.AddListener(Dismiss);

            m_InfoBox.SetActive(false);
        }

        public override Selectable GetSelectable()
        {
            // An open info box takes focus ahead of the list, so closing it is the only target.
            if (m_InfoBox.activeSelf)
            {
                return m_InfoBoxCloseButton;
            }

            // With no entries the offline back button is returned so a controller always has a
            // target.
            if (activeButtons.Count <= 0)
            {
                return m_NonSteamBackButton;
            }

            return activeButtons[0].ButtonComp;
        }

        /// <summary>
        /// Uses the same priority as GetSelectable: the info box close button, then the first
        /// entry, then the offline back button.
        /// </summary>
        public override void OnChangedToController()
        {
            if (m_InfoBox.activeSelf)
            {
                m_InfoBoxCloseButton.Select();
                return;
            }

            if (activeButtons.Count > 0)
            {
                activeButtons[0].ButtonComp.Select();
                return;
            }

            m_NonSteamBackButton.Select();
        }

        public override void OnClickBack()
        {
            Dismiss();
        }

        public override void OnShow()
        {
            // Prompts are set before the list is filled; LoadOfflineLevels does not depend on
            // them.
            SetButtons();

            LoadOfflineLevels();
        }

        private async void OnToolbarChangedAsync(int value)
        {
        }

        /// <summary>
        /// Shows controller prompts that match the current tab; a toolbar value outside the three
        /// tab constants leaves the button prompts unchanged.
        /// </summary>
        private void SetButtons()
        {
            //Axis
            GameInputManager.SetAxis(new ControllerDesignBinding("Prev. Tab", 10), new ControllerDesignBinding("Next Tab", 12), new ControllerDesignBinding("Change Page", 100));

            if (m_Toolbar.Value == SUBSCRIBED_LEVELS)
            {
                GameInputManager.SetButtons(new ControllerDesignBinding("Play", InputLayout.ConfirmButton), new ControllerDesignBinding("More Info", 7), new ControllerDesignBinding("Unsubscribe", 8), new ControllerDesignBinding("Back", InputLayout.CancelButton));
            }
            else if (m_Toolbar.Value == MY_LEVELS)
            {
                GameInputManager.SetButtons(new ControllerDesignBinding("Subscribe", InputLayout.ConfirmButton), new ControllerDesignBinding("Delete", 8), new ControllerDesignBinding("Back", InputLayout.CancelButton));
            }
            else if (m_Toolbar.Value == BROWSE_LEVELS)
            {
                GameInputManager.SetButtons(new ControllerDesignBinding("Subscribe", InputLayout.ConfirmButton), new ControllerDesignBinding("More Info", 7), new ControllerDesignBinding("Back", InputLayout.CancelButton));
            }
        }

        /// <summary>
        /// Polled each frame while enabled. A tab change needs the axis at exactly -1 or 1, moves
        /// one step within the toolbar's range, and is ignored while the info box is open.
        /// </summary>
        public void GameUpdate()
        {
            if (GameInputManager.GetAxisRaw("UI Change Tab") == -1f && !changedTab)
            {
                if (m_Toolbar.Value > SUBSCRIBED_LEVELS && !m_InfoBox.activeSelf)
                {
                    m_Toolbar.Value--;
                    changedTab = true;
                }
            }

            if (GameInputManager.GetAxisRaw("UI Change Tab") == 1f && !changedTab)
            {
                if (m_Toolbar.Value < m_Toolbar.Options.Count - 1 && !m_InfoBox.activeSelf)
                {
                    m_Toolbar.Value++;
                    changedTab = true;
                }
            }

            if (GameInputManager.GetAxisRaw("UI Change Tab") == 0f && changedTab)
            {
                changedTab = false;
            }

            // Both shortcuts act on the selected object, so they do nothing while none is
            // selected.
            if (GameInputManager.GetButtonDown("UI Second Action") && EventSystem.current.currentSelectedGameObject)
            {
                // Only a selected object that carries a WorkshopLevelButton reacts; on the
                // Subscribed tab the second action calls OnActionClicked, and on My Levels it
                // calls OnSecondActionClick.
                WorkshopLevelButton button;
                if (m_Toolbar.Value == SUBSCRIBED_LEVELS)
                {
                    button = EventSystem.current.currentSelectedGameObject.GetComponent<WorkshopLevelButton>();
                    if (button)
                    {
                        lastSelectedButton = button;
                        button.OnActionClicked();
                    }
                }
                else if (m_Toolbar.Value == MY_LEVELS)
                {
                    button = EventSystem.current.currentSelectedGameObject.GetComponent<WorkshopLevelButton>();
                    if (button)
                    {
                        lastSelectedButton = button;
                        button.OnSecondActionClick();
                    }
                }
            }

            if (GameInputManager.GetButtonDown("UI Primary Action") && EventSystem.current.currentSelectedGameObject)
            {
                // The primary action reaches OnSecondActionClick on the Subscribed and Browse tabs
                // only; on My Levels it does nothing here.
                WorkshopLevelButton button;
                if (m_Toolbar.Value == SUBSCRIBED_LEVELS)
                {
                    button = EventSystem.current.currentSelectedGameObject.GetComponent<WorkshopLevelButton>();
                    if (button)
                    {
                        lastSelectedButton = button;
                        button.OnSecondActionClick();
                    }
                }
                else if (m_Toolbar.Value == BROWSE_LEVELS)
                {
                    button = EventSystem.current.currentSelectedGameObject.GetComponent<WorkshopLevelButton>();
                    if (button)
                    {
                        lastSelectedButton = button;
                        button.OnSecondActionClick();
                    }
                }
            }

            if (GameInputManager.GetAxisRaw("UI Change Page") == 0f && changedPage)
            {
                changedPage = false;
            }

            // Page steps follow the same rules as tab steps: one step per axis push, and none
            // while the info box is open.
            if (GameInputManager.GetAxisRaw("UI Change Page") == -1f && !changedPage)
            {
                if (!m_InfoBox.activeSelf)
                {
                    changedPage = true;
                    ClickPreviousPageAsync();
                }
            }

            if (GameInputManager.GetAxisRaw("UI Change Page") == 1f && !changedPage)
            {
                if (!m_InfoBox.activeSelf)
                {
                    changedPage = true;
                    ClickNextPageAsync();
                }
            }
        }

        /// <summary>
        /// Leaves the page unchanged on page 1; otherwise it steps back, clears the list and awaits
        /// the next fetch.
        /// </summary>
        private async void ClickPreviousPageAsync()
        {
            if (currentPage <= 1)
            {
                return;
            }

            currentPage--;

            PoolAllButtons();

            await GetLevels();
        }

        /// <summary>
        /// Moves forward only while currentPage is below maxPages, then clears the list before
        /// fetching, so old entries never mix with the new page.
        /// </summary>
        private async void ClickNextPageAsync()
        {
            if (currentPage >= maxPages)
            {
                return;
            }

            currentPage++;

            PoolAllButtons();
            await GetLevels();
        }

        public async Task GetLevels()
        {
            
        }

        /// <summary>
        /// Chains the entries vertically with explicit navigation. The first entry has nothing
        /// above it and the last one leads down to the back button; with three entries, 0 goes down
        /// to 1, 1 links to 0 and 2, and 2 goes down to back. An empty list leaves everything
        /// unchanged.
        /// </summary>
        private void SetupNavigation(List<Selectable> selectables)
        {
            // If there's only 1 level, setup the buttons so they're able to go to the browse button.
            if (selectables.Count == 1)
            {
                Navigation navigation = selectables[0].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = null;
                navigation.selectOnDown = m_BackButton;
                selectables[0].navigation = navigation;
            }
            // If there's more levels, loop through them all and setup their buttons.
            else if (selectables.Count > 1)
            {
                for (int i = 0; i < selectables.Count; i++)
                {
                    Navigation navigation = selectables[i].navigation;
                    navigation.mode = Navigation.Mode.Explicit;

                    // If it's the first button.
                    if (i == 0)
                    {
                        navigation.selectOnUp = null;
                        navigation.selectOnDown = selectables[i + 1];
                    }
                    // If it's the last button.
                    else if (i == selectables.Count - 1)
                    {
                        navigation.selectOnDown = m_BackButton;
                        navigation.selectOnUp = selectables[i - 1];
                    }
                    // If it's a middle button.
                    else
                    {
                        navigation.selectOnDown = selectables[i + 1];
                        navigation.selectOnUp = selectables[i - 1];
                    }

                    selectables[i].navigation = navigation;
                }
            }
        }

        /// <summary>
        /// Restores focus only when the current device is a controller and a button has been
        /// remembered, so mouse users keep their own focus.
        /// </summary>
        private void GetLastSelected()
        {
            if (GameInputManager.CurrentDevice == InputDevice.Controller && lastSelectedButton != null)
            {
                lastSelectedButton.ButtonComp.Select();
            }
        }

        /// <summary>
        /// With no level files it shows the no-levels text and adds nothing. Otherwise it hides
        /// that text and shows one button per file, in the order LevelManager returns them, each
        /// filled from that file's exported data.
        /// </summary>
        private void LoadOfflineLevels()
        {
            string[] levels = LevelManager.GetCustomLevels();

            if (levels.Length == 0)
            {
                m_NoLevelsText.gameObject.SetActive(true);
                return;
            }

            m_NoLevelsText.gameObject.SetActive(false);

            for (int i = 0; i < levels.Length; i++)
            {
                WorkshopLevelButton level = GetLevelButton();

                ExportedLevelData exportedLevel = LevelManager.Instance.GetExportedLevelData(levels[i]);
                level.SetupSimple(exportedLevel.LevelName, exportedLevel.LevelDescription, exportedLevel.LevelAuthor, levels[i]);

                level.gameObject.SetActive(true);
            }
        }

        private void PoolAllButtons()
        {
            // The loop only counts; it pools element 0 each time, and PoolButton removes that
            // element, so after Count passes the active list is empty.
            for (int i = activeButtons.Count - 1; i >= 0; i--)
            {
                PoolButton(activeButtons[0]);
            }
        }

        /// <summary>
        /// Moves one button from the active list to the pool and hides it; a button pooled twice
        /// would sit in the pool twice.
        /// </summary>
        private void PoolButton(WorkshopLevelButton button)
        {
            m_PooledButtons.Add(button);
            activeButtons.Remove(button);
            button.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reuses the oldest pooled button when one exists. Otherwise it clones the offline
        /// template under the same parent and calls Init, so Init runs only once for each instance.
        /// Either way the button is added to the active list but is left for the caller to
        /// activate.
        /// </summary>
        private WorkshopLevelButton GetLevelButton(ulong id = 0)
        {
            WorkshopLevelButton newLevel = null;

            if (m_PooledButtons.Count > 0)
            {
                newLevel = m_PooledButtons[0];
                m_PooledButtons.RemoveAt(0);
            }
            else
            {
                newLevel = Instantiate(m_NonSteamWorkshopButton, m_NonSteamWorkshopButton.transform.parent);
                newLevel.Init();
            }

            activeButtons.Add(newLevel);

            return newLevel;
        }

        private void StartLoadingCircle()
        {
            m_LoadingCircle.gameObject.SetActive(true);
            // Adds 360 degrees around Z every second, repeats without end at a steady speed, and
            // the update flag keeps it turning while the time scale is zero.
            loadingCircleTween = m_LoadingCircle.transform.DORotate(new Vector3(0f, 0f, 360f), 1f, RotateMode.LocalAxisAdd).SetUpdate(true).SetLoops(-1).SetEase(Ease.Linear);
        }

        private void StopLoadingCircle()
        {
            // Kill with true completes the tween before killing it; the handle is then dropped and
            // the circle hidden.
            loadingCircleTween.Kill(true);
            loadingCircleTween = null;
            m_LoadingCircle.gameObject.SetActive(false);
        }
    }
}
