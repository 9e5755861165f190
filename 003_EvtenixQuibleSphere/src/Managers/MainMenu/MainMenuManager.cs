/*
 * Runs the main menu scene as a small state machine. m_CurrentState records which screen or dialog
 * is in front, and both the cancel handling in GameUpdate and the controller hand-off in
 * OnInputDeviceChanged switch on it. Start reads save progress, prepares the panels, wires their
 * dismiss events and the button listeners, and fades in. It then loads a random unlocked level as
 * a backdrop and places the camera above one of its blocks. Panels move by tweening RectTransform
 * anchors; while a slide runs, m_AcceptInput and EventSystem navigation are off, and the tween's
 * completion callback turns them back on. Leaving for the game or the editor fades to black and
 * loads the scene when the fade completes, with LevelSettings carrying what to load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.Saving;
using Evtenix.QuibleSphere.UI;
using Evtenix.QuibleSphere.UI.MainMenu;
using Evtenix.QuibleSphere.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using PatchNotes = Evtenix.QuibleSphere.UI.MainMenu.PatchNotes;

namespace Evtenix.QuibleSphere.Managers.MainMenu
{
    /// <summary>
    /// Found lazily through Instance. While enabled it is registered with the HertzLib update
    /// manager, which calls GameUpdate.
    /// </summary>
    internal class MainMenuManager : MonoBehaviour, IUpdate
    {
        /// <summary>
        /// Both the cancel handler and the device-change handler return early on Exit and
        /// PlayCustomLevels, so nothing reacts while the menu is leaving.
        /// </summary>
        private enum MainMenuState
        {
            Exit,
            Quitting,
            PatchNotes,
            Start,
            Play,
            Stats,
            SelectLevel,
            CustomLevels,
            PlayCustomLevels,
            Settings,
            Credits,
            Challenges,
            Notify
        }

        /// <summary>
        /// Written before a scene load (LevelToLoad, PlayedLevel, CustomLevel and the custom level
        /// fields) and read again in SetupViewsAsync to choose which view the menu opens on.
        /// </summary>
        [SerializeField] private LevelSettings m_LevelSettings = null;
        [SerializeField] private LevelList m_LevelList = null;
        [SerializeField] private SceneObject m_GameScene = null;
        [SerializeField] private SceneObject m_LevelEditorScene = null;
        /// <summary>
        /// Seconds for each anchor slide. The outgoing and incoming tweens share this value, so
        /// they finish together.
        /// </summary>
        [SerializeField] private float m_TransistionTime = 0.2f;
        [SerializeField] private Ease m_TransistionEase = Ease.Linear;
        /// <summary>
        /// Used both for the music volume fades and for the black fader when leaving the scene.
        /// </summary>
        [SerializeField] private float m_FadeTime = 0.5f;
        [SerializeField] private Transform cameraHolder = null;
        [SerializeField] private Image m_Fader = null;

        [SerializeField] private RectTransform m_Main = null;
        [SerializeField] private TextMeshProUGUI m_VersionText = null;

        [SerializeField] private RectTransform m_StartButtons = null;
        [SerializeField] private Button m_PlayButton = null;
        [SerializeField] private Button m_StatisticsButton = null;
        [SerializeField] private Button m_CreateLevelsButton = null;
        [SerializeField] private Button m_CreditsButton = null;
        [SerializeField] private Button m_SettingsButton = null;
        [SerializeField] private Button m_PrivacyButton = null;
        [SerializeField] private Button m_QuitButton = null;

        [SerializeField] private RectTransform m_PlayButtons = null;
        [SerializeField] private Button m_ContinueButton = null;
        [SerializeField] private Button m_NewGameButton = null;
        [SerializeField] private Button m_SelectLevelButton = null;
        [SerializeField] private Button m_ChallengesButton = null;
        [SerializeField] private Button m_CustomLevelsButton = null;
        [SerializeField] private Button m_PlayBackButton = null;

        [SerializeField] private PatchNotes m_PatchNotes = null;
        [SerializeField] private Credits m_Credits = null;
        [SerializeField] private StatisticsPanel m_Stats = null;
        [SerializeField] private SelectLevel m_SelectLevel = null;
        [SerializeField] private ChallengesPanel m_Challenges = null;
        [SerializeField] private CustomLevels m_CustomLevels = null;

        [SerializeField] private LevelEditor.DialogWindow m_DialogWindow = null;

        public LevelSettings LevelSettings
        {
            get { return m_LevelSettings; }
        }

        public SelectLevel SelectLevel
        {
            get { return m_SelectLevel; }
        }

        public LevelEditor.DialogWindow Dialog
        {
            get { return m_DialogWindow; }
        }

        /// <summary>
        /// Gate checked by GameUpdate and most click handlers. It is cleared while a slide tween
        /// runs, while remapping, while the bug reporter is open and once a level starts loading.
        /// </summary>
        private bool m_AcceptInput = true;
        /// <summary>
        /// Holds the gate's value from the moment the bug reporter opens, so closing it restores
        /// that value and not simply true.
        /// </summary>
        private bool m_PreviousAcceptInput = false;
        /// <summary>
        /// Read once in Start from saved progress. It decides whether the Challenges button is
        /// shown and whether the challenges panel is initialised.
        /// </summary>
        private bool m_AllLevelsUnlocked = false;
        private MainMenuState m_CurrentState = MainMenuState.Start;
        /// <summary>
        /// The view that SwitchView slides out. It is replaced only when the slide tween completes,
        /// so during a slide it still names the old view.
        /// </summary>
        private RectTransform m_CurrentView = null;
        private EventSystem m_ES = null;
        private MusicEntity m_Music;

        private static MainMenuManager instance;

        public static MainMenuManager Instance
        {
            // Unity's overloaded bool check treats a destroyed component as false, so the search
            // runs again after the cached menu has been destroyed.
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<MainMenuManager>();
                }

                return instance;
            }
        }

        /// <summary>
        /// The order matters: SetupMusic must run before the mixer call at the end, and
        /// SetupViewsAsync sets m_CurrentState, which Select reads. The backdrop level is loaded
        /// only after the menu is set up.
        /// </summary>
        private void Start()
        {
            m_ES = EventSystem.current;
            m_DialogWindow.Init();
            m_DialogWindow.gameObject.SetActive(false);

            bool corruptSave = false;
            // An IOException while reading progress counts as a corrupt save. Progress is reset,
            // levels count as locked for this session, and the notice dialog is shown further
            // down.
            try
            {
                m_AllLevelsUnlocked = ProgressManager.AllLevelsUnlocked();
            }
            catch (IOException)
            {
                corruptSave = true;
                m_AllLevelsUnlocked = false;
                ProgressManager.ResetProgress();
            }

            m_VersionText.text = Application.version;

            CursorManager.ShowCursor(true);

            // The slide tweens use SetUpdate(true) and ignore the time scale, but the fader and
            // the music fades do not, so the scale is set back to normal speed here.
            Time.timeScale = 1.0f;

            SetupMusic();
            // This async method runs synchronously up to its only await, which is in the
            // custom-level branch. In the other branches the view and state are fully set before
            // the next line.
            SetupViewsAsync();
            SetupEvents();
            SetupButtons();

            // Passing false keeps the fader from blocking raycasts, so the menu can already be
            // clicked during this one-second fade.
            FadeIn(1.0f, false);
            Select();

            // The notice comes after the views are set up and selected, so it keeps the state
            // and the focus.
            if (corruptSave)
            {
                m_CurrentState = MainMenuState.Notify;
                Dialog.ShowDialog("Corrupt save file!",
                    "Oh no! Your save file has been corrupt!\nUnfortunately, all your progress will be reset!",
                    "OK :(",
                    OnConfirmCorruptSaveFile);
                SelectButton(Dialog.YesButton);
            }

            // The patch notes panel is initialised in SetupViewsAsync but starts hidden.
            m_PatchNotes.gameObject.SetActive(false);

            // Only levels already unlocked in the saved progress are candidates for the backdrop.
            // Random.Range with int bounds excludes the upper bound, so every index from 0 to
            // Count-1 can be picked.
            List<TextAsset> levelFiles = new List<TextAsset>();
            for (int i = 0; i < m_LevelList.Levels.Count; i++)
            {
                if (ProgressManager.GetLevelProgress(m_LevelList.Levels[i].LevelIdentifier).Unlocked)
                {
                    levelFiles.Add(m_LevelList.Levels[i].LevelFile);
                }
            }

            LevelManager.Instance.LoadLevel(levelFiles[Random.Range(0, levelFiles.Count)]);

            // Makes at most as many random picks as there are objects, repeats allowed. It takes
            // the first object whose name contains "block" in any case and places the camera 4
            // units above it. With 10 objects it tries up to 10 picks, and if none matches the
            // camera stays at (0, 4, 0).
            bool ok = false;
            int guard = 0;
            LevelEditor.LevelEditorObject[] objects =
                LevelManager.Instance.Objects.Values.ToArray();
            Vector3 cameraPosition = new Vector3(0, 4, 0);
            while (!ok && guard < objects.Length)
            {
                var selected =
                    objects[Random.Range(0, objects.Length)];
                if (selected.gameObject.name.ToLowerInvariant().Contains("block"))
                {
                    ok = true;
                    cameraPosition = new Vector3(selected.transform.position.x,
                        selected.transform.position.y + 4,
                        selected.transform.position.z);
                    break;
                }

                guard++;
            }

            cameraHolder.transform.position = cameraPosition;
            // Sets the exposed "MusicLowpass" parameter on the mixer that the music source outputs
            // to.
            m_Music.MusicAudio.outputAudioMixerGroup.audioMixer.SetFloat("MusicLowpass", 22000f);
            StatsManager.UpdateStats();
        }

        /// <summary>
        /// Runs when the corrupt-save notice is confirmed. It hands focus back to the Start
        /// buttons.
        /// </summary>
        private void OnConfirmCorruptSaveFile()
        {
            m_CurrentState = MainMenuState.Start;
            Select();
        }

        private void OnApplicationQuit()
        {
            // On quit, LevelSettings is reset without the challenge flag.
            if (m_LevelSettings != null)
            {
                m_LevelSettings.Reset(false);
            }
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnDisable. The panel dismiss events are
        /// wired separately in SetupEvents.
        /// </summary>
        private void OnEnable()
        {
            GameInputManager.OnDeviceChange += OnInputDeviceChanged;
            SettingsManager.OnClickBack += SettingsOnClickBack;
            BugReporter.OnOpenBugReport += OnOpenBugReporter;
            BugReporter.OnDismissBugReport += OnCloseBugReporter;
            SettingsRemapControllers.OnStartRemap += OnStartRemap;
            SettingsRemapControllers.OnFinishRemap += OnFinishRemap;
            Evtenix.HertzLib.UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            GameInputManager.OnDeviceChange -= OnInputDeviceChanged;
            SettingsManager.OnClickBack -= SettingsOnClickBack;
            BugReporter.OnOpenBugReport -= OnOpenBugReporter;
            BugReporter.OnDismissBugReport -= OnCloseBugReporter;
            SettingsRemapControllers.OnStartRemap -= OnStartRemap;
            SettingsRemapControllers.OnFinishRemap -= OnFinishRemap;
            Evtenix.HertzLib.UpdateManager.RemoveUpdate(this);

            // The panel references are null-checked before unsubscribing because they are
            // serialized references that may already be gone when the component is disabled.
            if (m_Stats != null)
            {
                m_Stats.OnPanelDismiss -= OnCloseStats;
            }

            if (m_SelectLevel != null)
            {
                m_SelectLevel.OnPanelDismiss -= OnCloseSelectLevel;
            }

            if (m_CustomLevels != null)
            {
                m_CustomLevels.OnPanelDismiss -= OnCloseCustomLevels;
            }

            if (m_PatchNotes != null)
            {
                m_PatchNotes.OnPanelDismiss -= OnClosePatchNotes;
            }

            if (m_Credits != null)
            {
                m_Credits.OnPanelDismiss -= OnCloseCredits;
            }
        }

        /// <summary>
        /// Only a switch to a controller is handled, because only a controller needs a focused
        /// element. In dialog states focus goes to a dialog button: OK for a notice, No for the
        /// quit question. Open panels move their own focus.
        /// </summary>
        private void OnInputDeviceChanged(InputDevice device)
        {
            if (device == InputDevice.Controller)
            {
                switch (m_CurrentState)
                {
                    case MainMenuState.Exit:
                    case MainMenuState.PlayCustomLevels:
                        return;
                    case MainMenuState.Notify:
                        SelectButton(m_DialogWindow.YesButton);
                        return;
                    case MainMenuState.Quitting:
                        SelectButton(m_DialogWindow.NoButton);
                        return;
                    case MainMenuState.PatchNotes:
                        m_PatchNotes.OnChangedToController();
                        break;
                    case MainMenuState.Start:
                    case MainMenuState.Play:
                        Select();
                        break;
                    case MainMenuState.Stats:
                        m_Stats.OnChangedToController();
                        break;
                    case MainMenuState.Credits:
                        m_Credits.OnChangedToController();
                        break;
                    case MainMenuState.SelectLevel:
                        m_SelectLevel.OnChangedToController();
                        break;
                    case MainMenuState.Challenges:
                        m_Challenges.OnChangedToController();
                        break;
                    case MainMenuState.CustomLevels:
                        m_CustomLevels.OnChangedToController();
                        break;
                    case MainMenuState.Settings:
                        SettingsManager.Instance.Select();
                        break;
                }
            }
        }

        private void OnCloseBugReporter()
        {
            // Restores whatever the gate was when the reporter opened, so a reporter opened
            // mid-slide does not re-enable input early.
            m_AcceptInput = m_PreviousAcceptInput;
        }

        private void OnOpenBugReporter()
        {
            m_PreviousAcceptInput = m_AcceptInput;
            m_AcceptInput = false;
        }

        private void OnStartRemap()
        {
            // Input stays off for the whole remap. OnFinishRemap sets it back to true regardless
            // of its earlier value.
            m_AcceptInput = false;
        }

        private void OnFinishRemap()
        {
            m_AcceptInput = true;
        }

        /// <summary>
        /// Routes the "UI Cancel" press according to the current state. On Start it does not quit;
        /// it only moves focus to the Quit button, which SelectButton does only with a controller.
        /// In the Notify and Quitting dialogs it focuses the Yes/OK button. Open panels are sent
        /// their own back action.
        /// </summary>
        public void GameUpdate()
        {
            if (GameInputManager.GetButtonDown("UI Cancel") && m_AcceptInput)
            {
                switch (m_CurrentState)
                {
                    case MainMenuState.Exit:
                    case MainMenuState.PlayCustomLevels:
                        return;
                    case MainMenuState.Notify:
                        SelectButton(m_DialogWindow.YesButton);
                        break;
                    case MainMenuState.Quitting:
                        SelectButton(m_DialogWindow.YesButton);
                        break;
                    case MainMenuState.PatchNotes:
                        m_PatchNotes.OnClickBack();
                        break;
                    case MainMenuState.Start:
                        SelectButton(m_QuitButton);
                        break;
                    case MainMenuState.Stats:
                        m_Stats.OnClickBack();
                        break;
                    case MainMenuState.Credits:
                        m_Credits.OnClickBack();
                        break;
                    case MainMenuState.Play:
                        ClickPlayBack();
                        break;
                    case MainMenuState.SelectLevel:
                        m_SelectLevel.OnClickBack();
                        break;
                    case MainMenuState.Challenges:
                        m_Challenges.OnClickBack();
                        break;
                    case MainMenuState.CustomLevels:
                        m_CustomLevels.OnClickBack();
                        break;
                    case MainMenuState.Settings:
                        SettingsManager.Instance.OnPressBack();
                        break;
                }
            }
        }

        private void SetupMusic()
        {
            m_Music = MusicEntity.Instance;
            // Fades the music to volume 0.6 over m_FadeTime. Playback starts only if the source is
            // not already playing, so a running track is not restarted.
            m_Music.MusicAudio.DOFade(0.6f, m_FadeTime);
            if (!m_Music.MusicAudio.isPlaying)
            {
                m_Music.MusicAudio.Play();
            }
        }

        /// <summary>
        /// Prepares every panel hidden, then picks the opening view from LevelSettings. Returning
        /// from a custom level opens the custom levels panel with the Play buttons behind it.
        /// Returning from a regular level opens the Play buttons. Otherwise the Start buttons are
        /// shown.
        /// </summary>
        private async void SetupViewsAsync()
        {
            // Anchors of (0,0) to (1,1) fill the parent, clearing any offset left by an earlier
            // slide.
            SetRectTransformAnchors(m_StartButtons, 0, 0, 1, 1);
            SetRectTransformAnchors(m_PlayButtons, 0, 0, 1, 1);

            m_PatchNotes.Init(this);

            m_SelectLevel.gameObject.SetActive(false);
            m_SelectLevel.Init(this);

            m_Stats.gameObject.SetActive(false);
            m_Stats.Init(this);

            m_Challenges.gameObject.SetActive(false);
            // The challenges panel is only initialised when every level is unlocked, matching the
            // Challenges button that SetupButtons shows only in that case.
            if (m_AllLevelsUnlocked)
            {
                m_Challenges.Init(this);
            }

            // Active only when the menu opens straight into the custom levels panel.
            m_CustomLevels.gameObject.SetActive(m_LevelSettings.PlayedLevel && m_LevelSettings.CustomLevel);
            m_CustomLevels.Init(this);

            m_Credits.gameObject.SetActive(false);
            m_Credits.Init(this);

            if (m_LevelSettings.PlayedLevel && m_LevelSettings.CustomLevel)
            {
                m_CurrentView = m_CustomLevels.PanelView;
                m_Main.gameObject.SetActive(false);
                m_StartButtons.gameObject.SetActive(false);
                m_PlayButtons.gameObject.SetActive(true);
                // Everything after this await runs once the levels are fetched, which can be after
                // Start has returned. Until then m_CurrentState keeps its previous value.
                await m_CustomLevels.GetLevels();
                m_CustomLevels.OnShow();
                m_CurrentState = MainMenuState.CustomLevels;

                if (GameInputManager.CurrentDevice == InputDevice.Controller)
                {
                    m_CustomLevels.OnChangedToController();
                }
            }
            else if (m_LevelSettings.PlayedLevel && !m_LevelSettings.CustomLevel)
            {
                m_CurrentView = m_Main;
                m_Main.gameObject.SetActive(true);
                m_StartButtons.gameObject.SetActive(false);
                m_PlayButtons.gameObject.SetActive(true);
                m_CurrentState = MainMenuState.Play;
            }
            else
            {
                m_CurrentView = m_Main;
                m_Main.gameObject.SetActive(true);
                m_StartButtons.gameObject.SetActive(true);
                m_PlayButtons.gameObject.SetActive(false);
                m_CurrentState = MainMenuState.Start;
            }

            SettingsManager.Instance.SettingsView.gameObject.SetActive(false);

            SetDefaultButtons();
        }

        private void SetDefaultButtons()
        {
            // Restores the controller prompt bar used on the main buttons: Confirm and Back on
            // top, with no axis hint.
            GameInputManager.SetUILocation(GameInputManager.UILocation.OnTop);
            GameInputManager.SetButtons(new ControllerDesignBinding("Confirm", InputLayout.ConfirmButton),
                new ControllerDesignBinding("Back", InputLayout.CancelButton));
            GameInputManager.SetAxis(null);
        }

        /// <summary>
        /// Each panel reports its own dismissal, and the handlers below slide the main view back
        /// and restore focus.
        /// </summary>
        private void SetupEvents()
        {
            m_Stats.OnPanelDismiss += OnCloseStats;
            m_SelectLevel.OnPanelDismiss += OnCloseSelectLevel;
            m_CustomLevels.OnPanelDismiss += OnCloseCustomLevels;
            m_PatchNotes.OnPanelDismiss += OnClosePatchNotes;
            m_Credits.OnPanelDismiss += OnCloseCredits;
            m_Challenges.OnPanelDismiss += OnCloseChallenges;
        }

        /// <summary>
        /// Slides the main view back (backward direction) and returns to the state that owns the
        /// button which opened the panel. Focus goes back to that button, and the default prompts
        /// are restored. Statistics lives in the Start group, so the state is Start.
        /// </summary>
        private void OnCloseStats(RectTransform view)
        {
            SwitchView(m_Main, false);
            m_CurrentState = MainMenuState.Start;
            SelectButton(m_StatisticsButton);
            SetDefaultButtons();
        }

        /// <summary>
        /// Select Level is in the Play group, so closing it returns to Play, not Start.
        /// </summary>
        private void OnCloseSelectLevel(RectTransform view)
        {
            SwitchView(m_Main, false);
            m_CurrentState = MainMenuState.Play;
            SelectButton(m_SelectLevelButton);
            SetDefaultButtons();
        }

        private void OnCloseCustomLevels(RectTransform view)
        {
            SwitchView(m_Main, false);
            m_CurrentState = MainMenuState.Play;
            SelectButton(m_CustomLevelsButton);
            SetDefaultButtons();
        }

        /// <summary>
        /// Patch notes are hidden directly, with no slide, and m_CurrentView is left unchanged.
        /// </summary>
        private void OnClosePatchNotes(RectTransform view)
        {
            view.gameObject.SetActive(false);
            m_CurrentState = MainMenuState.Start;
            Select();
        }

        private void OnCloseCredits(RectTransform view)
        {
            SwitchView(m_Main, false);
            m_CurrentState = MainMenuState.Start;
            SelectButton(m_CreditsButton);
            SetDefaultButtons();
        }

        private void OnCloseChallenges(RectTransform view)
        {
            SwitchView(m_Main, false);
            m_CurrentState = MainMenuState.Play;
            SelectButton(m_ChallengesButton);
            SetDefaultButtons();
        }

        private void OnCloseQuitDialog()
        {
            // The handler removes itself so it runs once per dialog; ClickQuit adds it again each
            // time the dialog is opened.
            m_DialogWindow.OnWindowClose -= OnCloseQuitDialog;
            m_CurrentState = MainMenuState.Start;
            SelectButton(m_QuitButton);
        }

        /// <summary>
        /// Listeners are added once here. Both button groups get vertical navigation from their
        /// Selectables as found at this point.
        /// </summary>
        private void SetupButtons()
        {
            m_PlayButton.onClick.AddListener(ClickPlay);
            m_StatisticsButton.onClick.AddListener(ClickStatistics);
            m_CreateLevelsButton.onClick.AddListener(CreateLevelsClick);
            m_PrivacyButton.gameObject.SetActive(true);
            m_CreditsButton.onClick.AddListener(ClickCredits);
            m_SettingsButton.onClick.AddListener(ClickSettings);
            m_QuitButton.onClick.AddListener(ClickQuit);

            UIManager.CreateVerticalNavigation(m_StartButtons.GetComponentsInChildren<Selectable>());

            m_NewGameButton.onClick.AddListener(NewGame);
            m_ContinueButton.onClick.AddListener(Continue);
            // The Continue entry is shown only when progress holds a non-blank continue
            // identifier. Its parent container is toggled, which Select later checks.
            m_ContinueButton.transform.parent.gameObject.SetActive(
                    !string.IsNullOrWhiteSpace(ProgressManager.GetContinue()));

            m_SelectLevelButton.onClick.AddListener(ClickSelectLevel);
            if (m_AllLevelsUnlocked)
            {
                m_ChallengesButton.transform.parent.gameObject.SetActive(true);
                m_ChallengesButton.onClick.AddListener(ClickChallenges);
                // Sets explicit up/down links for Select Level: New Game above, Challenges below.
                m_SelectLevelButton.navigation = CreateNavigation(m_SelectLevelButton, m_NewGameButton, m_ChallengesButton);
            }
            else
            {
                m_ChallengesButton.transform.parent.gameObject.SetActive(false);
            }

            m_CustomLevelsButton.onClick.AddListener(CustomLevels);
            m_PlayBackButton.onClick.AddListener(ClickPlayBack);
            
            // GetComponentsInChildren without includeInactive skips inactive objects, so the
            // Continue or Challenges entries hidden above are left out of this navigation.
            UIManager.CreateVerticalNavigation(m_PlayButtons.GetComponentsInChildren<Selectable>());
        }

        /// <summary>
        /// Navigation is a struct, so this edits a copy of the target's settings. The caller must
        /// assign the result back, as SetupButtons does.
        /// </summary>
        private Navigation CreateNavigation(Selectable target, Selectable up, Selectable down)
        {
            Navigation navigation = target.navigation;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;

            return navigation;
        }

        private void ClickPlay()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            // The state is set before SwitchStartView because that method reads it to decide which
            // group slides out. Play means the Start buttons leave.
            m_CurrentState = MainMenuState.Play;
            SwitchStartView();
            Select();
        }

        private void ClickCredits()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Credits;
            // Slides forward into the credits panel, then focuses its first selectable and
            // switches the prompts to the horizontal layout used by panels.
            SwitchView(m_Credits.PanelView, true);
            SelectButton(m_Credits.GetSelectable());
            m_Credits.OnShow();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        private void ClickStatistics()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Stats;
            SwitchView(m_Stats.PanelView, true);
            SelectButton(m_Stats.GetSelectable());
            m_Stats.OnShow();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        private void CreateLevelsClick()
        {
            // Exit makes GameUpdate and device changes ignore input. SetButtons with no arguments
            // clears the controller prompts.
            m_CurrentState = MainMenuState.Exit;
            GameInputManager.SetButtons();
            m_LevelSettings.Reset(false);
            // You can press a button and change the state, even when the buttons shouldn't work.
            m_ES.sendNavigationEvents = false;

            m_Music.MusicAudio.DOFade(0, m_FadeTime);
            // Both flags are cleared so that, coming back from the editor, SetupViewsAsync opens
            // on the Start buttons.
            m_LevelSettings.CustomLevel = false;
            m_LevelSettings.PlayedLevel = false;
            // The editor scene loads only when the screen is fully black. The music is stopped at
            // the same moment, after fading out over the same time.
            FadeOut(m_FadeTime).OnComplete(() =>
            {
                m_Music.MusicAudio.Stop();
                SceneManager.LoadScene(m_LevelEditorScene);
            });
        }

        private void ClickSettings()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Settings;
            SwitchView(SettingsManager.Instance.SettingsView, true);
            // Settings handles its own focus in Show, so no SelectButton call is needed here.
            SettingsManager.Instance.Show();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        /// <summary>
        /// Raised by SettingsManager's back action. It is ignored while a slide or load has input
        /// gated.
        /// </summary>
        private void SettingsOnClickBack()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Start;
            SwitchView(m_Main, false);
            SetDefaultButtons();
            SelectButton(m_SettingsButton);
        }

        private void ClickQuit()
        {
            // Yes calls Quit and No has no callback. In both cases the dialog's close event runs
            // OnCloseQuitDialog, which restores the Start state.
            Dialog.ShowDialog("Quitting", "Are you sure you want to quit?", "Yes", "No", Quit, null);
            m_CurrentState = MainMenuState.Quitting;
            m_DialogWindow.OnWindowClose += OnCloseQuitDialog;
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        public void Quit()
        {
            Application.Quit();
        }

        private void NewGame()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            // Exit is set before LoadLevel so cancel presses are ignored during the fade. Index 0
            // is the first entry in the level list.
            m_CurrentState = MainMenuState.Exit;
            LoadLevel(0);
        }

        private void Continue()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Exit;
            // Looked up by identifier. If no level matches, nothing loads and the state stays
            // Exit.
            LoadLevel(ProgressManager.GetContinue());
        }

        private void ClickSelectLevel()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.SelectLevel;
            SwitchView(m_SelectLevel.PanelView, true);
            SelectButton(m_SelectLevel.GetSelectable());
            m_SelectLevel.OnShow();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        private void ClickChallenges()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.Challenges;
            SwitchView(m_Challenges.PanelView, true);
            SelectButton(m_Challenges.GetSelectable());
            m_Challenges.OnShow();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        /// <summary>
        /// The state and the slide change at once. OnShow and the prompt change wait until the
        /// level list is fetched.
        /// </summary>
        private async void CustomLevels()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_CurrentState = MainMenuState.CustomLevels;
            SwitchView(m_CustomLevels.PanelView, true);
            SelectButton(m_CustomLevels.GetSelectable());
            await m_CustomLevels.GetLevels();
            m_CustomLevels.OnShow();
            GameInputManager.SetUILocation(GameInputManager.UILocation.Horizontal);
        }

        private void ClickPlayBack()
        {
            if (!m_AcceptInput)
            {
                return;
            }

            // Start is set before SwitchStartView, so the Play group slides out and the Start
            // group slides in.
            m_CurrentState = MainMenuState.Start;
            SwitchStartView();
            Select();
        }

        /// <summary>
        /// Shared preparation for every load: it clears the prompts and axis, freezes navigation
        /// and input, and resets LevelSettings with the challenge flag. PlayedLevel is set so the
        /// next menu visit opens on the Play buttons.
        /// </summary>
        private void LoadLevel(bool challenge = false)
        {
            if (!m_AcceptInput)
            {
                return;
            }

            GameInputManager.SetButtons();
            GameInputManager.SetAxis();
            m_CurrentState = MainMenuState.Exit;
            m_ES.sendNavigationEvents = false;
            m_AcceptInput = false;
            m_LevelSettings.Reset(challenge);
            m_LevelSettings.PlayedLevel = true;
        }

        public void LoadLevel(int index, bool challenge = false)
        {
            LoadLevel(challenge);
            // The index is into m_LevelList.Levels, which is the order LoadLevel(string) searches.
            m_LevelSettings.LevelToLoad = index;
            FadeOut(m_FadeTime).OnComplete(delegate { SceneManager.LoadScene(m_GameScene); });
        }

        public void LoadLevel(string identifier, bool challenge = false)
        {
            // Linear search; only the first level with a matching identifier is loaded.
            for (int i = 0; i < m_LevelList.Levels.Count; i++)
            {
                if (m_LevelList.Levels[i].LevelIdentifier == identifier)
                {
                    LoadLevel(i, challenge);
                    break;
                }
            }
        }

        public void LoadCustomLevel(string path, string author)
        {
            // A missing file shows an error dialog in the Notify state instead of loading.
            // Confirming it returns to the custom levels panel.
            if (!File.Exists(path))
            {
                m_CurrentState = MainMenuState.Notify;
                Dialog.ShowDialog("Error!", "Something went wrong when loading a custom level!\nSorry!", "OK",
                    OnConfirmCustomLevelError);
                SelectButton(Dialog.YesButton);
                return;
            }

            // Shares the regular preparation, then marks the load as custom. The game scene then
            // reads the path and author from LevelSettings.
            LoadLevel(false);
            m_LevelSettings.CustomLevel = true;
            m_LevelSettings.CustomLevelToLoad = path;
            m_LevelSettings.CustomLevelAuthor = author;
            m_LevelSettings.CustomLevelID = 0;
            FadeOut(m_FadeTime).OnComplete(delegate { SceneManager.LoadScene(m_GameScene); });
        }

        private void OnConfirmCustomLevelError()
        {
            m_CurrentState = MainMenuState.CustomLevels;
            Select();
        }

        /// <summary>
        /// Only the Start and Play states have a default button. In Play, Continue is preferred
        /// when its container is visible, otherwise New Game. Other states leave focus alone.
        /// </summary>
        private void Select()
        {
            if (m_CurrentState == MainMenuState.Start)
            {
                SelectButton(m_PlayButton);
            }
            else if (m_CurrentState == MainMenuState.Play)
            {
                if (m_ContinueButton.transform.parent.gameObject.activeSelf)
                {
                    SelectButton(m_ContinueButton);
                }
                else
                {
                    SelectButton(m_NewGameButton);
                }
            }
        }

        private void SwitchView(RectTransform newView, bool forward)
        {
            // When the slide ends, the outgoing view is deactivated, the new view becomes current,
            // and navigation and input are switched back on.
            SwitchView(m_CurrentView, newView, forward).OnComplete(() =>
            {
                m_CurrentView.gameObject.SetActive(false);
                m_CurrentView = newView;
                m_ES.sendNavigationEvents = true;
                m_AcceptInput = true;
            });
        }

        /// <summary>
        /// Play means the player is moving into the Play group, so the Start buttons are the ones
        /// leaving.
        /// </summary>
        private void SwitchStartView()
        {
            if (m_CurrentState == MainMenuState.Play)
            {
                SwitchStartView(m_StartButtons, m_PlayButtons);
            }
            else
            {
                SwitchStartView(m_PlayButtons, m_StartButtons);
            }
        }

        /// <summary>
        /// Vertical slide between the two button groups. The outgoing group goes from full size (y
        /// 0..1) down to y -1..0 while the incoming one drops from y 1..2 into 0..1. Input resumes
        /// only when the incoming tween completes.
        /// </summary>
        private void SwitchStartView(RectTransform start, RectTransform end)
        {
            if (!m_AcceptInput)
            {
                return;
            }

            m_AcceptInput = false;
            m_ES.sendNavigationEvents = false;

            SetRectTransformAnchors(start, 0, 0, 1, 1);
            SetRectTransformAnchors(end, 0, 1, 1, 2);
            end.gameObject.SetActive(true);

            DORectTransformAnchors(start, 0, -1, 1, 0, m_TransistionTime);
            DORectTransformAnchors(end, 0, 0, 1, 1, m_TransistionTime).OnComplete(() =>
            {
                start.gameObject.SetActive(false);
                m_ES.sendNavigationEvents = true;
                m_AcceptInput = true;
            });
        }

        /// <summary>
        /// Horizontal slide that keeps each view's vertical anchors. Going forward, the new view
        /// starts at x 1..2 (off to the right) and the current one moves to -1..0; going back
        /// mirrors this. It returns null without sliding when input is gated, otherwise the new
        /// view's tween, whose completion marks the end of the slide.
        /// </summary>
        private Tween SwitchView(RectTransform currentView, RectTransform newView, bool forward)
        {
            if (!m_AcceptInput)
            {
                return null;
            }

            m_AcceptInput = false;
            m_ES.sendNavigationEvents = false;

            newView.gameObject.SetActive(true);

            SetRectTransformAnchors(currentView, 0, currentView.anchorMin.y, 1,
                currentView.anchorMax.y);
            if (forward)
            {
                SetRectTransformAnchors(newView, 1, newView.anchorMin.y, 2,
                    newView.anchorMax.y);
                DORectTransformAnchors(currentView, -1, currentView.anchorMin.y, 0,
                    currentView.anchorMax.y, m_TransistionTime);
            }
            else
            {
                SetRectTransformAnchors(newView, -1, newView.anchorMin.y, 0,
                    newView.anchorMax.y);
                DORectTransformAnchors(currentView, 1, currentView.anchorMin.y, 2,
                    currentView.anchorMax.y, m_TransistionTime);
            }

            return DORectTransformAnchors(newView, 0, newView.anchorMin.y, 1, newView.anchorMax.y, m_TransistionTime);
        }

        private void SetRectTransformAnchors(RectTransform target, float x1, float y1, float x2, float y2)
        {
            target.anchorMin = new Vector2(x1, y1);
            target.anchorMax = new Vector2(x2, y2);
        }

        /// <summary>
        /// Min and max anchors are tweened with the same duration and ease, so they end together.
        /// Only the max tween is returned to carry callbacks. SetUpdate(true) runs the tweens on
        /// unscaled time.
        /// </summary>
        private Tweener DORectTransformAnchors(RectTransform target, float x1, float y1, float x2, float y2,
            float duration)
        {
            target.DOAnchorMin(new Vector2(x1, y1), duration).SetUpdate(true).SetEase(m_TransistionEase);
            return target.DOAnchorMax(new Vector2(x2, y2), duration).SetUpdate(true).SetEase(m_TransistionEase);
        }

        private Tweener FadeOut(float fadeTime, bool blockRaycasts = true)
        {
            // Starts from transparent black and fades to opaque. It blocks raycasts by default so
            // clicks cannot reach the menu while leaving. Callers chain the scene load on the
            // returned tween.
            m_Fader.color = new Color(0, 0, 0, 0);
            m_Fader.gameObject.SetActive(true);
            m_Fader.raycastTarget = blockRaycasts;
            return m_Fader.DOFade(1, fadeTime);
        }

        private Tweener FadeIn(float fadeTime, bool blockRaycasts = true)
        {
            // Starts fully black and fades to clear, then deactivates the fader so it no longer
            // covers the UI.
            m_Fader.color = new Color(0, 0, 0, 1);
            m_Fader.gameObject.SetActive(true);
            m_Fader.raycastTarget = blockRaycasts;
            return m_Fader.DOFade(0, fadeTime).OnComplete(delegate { m_Fader.gameObject.SetActive(false); });
        }

        private void SelectButton(Selectable target)
        {
            // With a controller the target gets focus. With any other device the selection is
            // cleared, so no button stays highlighted under the mouse.
            if (GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                if (target != null)
                {
                    target.Select();
                }
            }
            else
            {
                m_ES.SetSelectedGameObject(null);
            }
        }
    }
}
