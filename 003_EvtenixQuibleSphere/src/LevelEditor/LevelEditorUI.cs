/*
 * Drives the level editor's on-screen interface: toolbar buttons, keyboard shortcuts, the
 * grid-size field, the editor windows, the info popup and a screenshot mode used for level export.
 * Awake starts the scene black and silent, and Init wires every control and fades both back in.
 * After that, UpdateManager calls GameUpdate each frame to poll the shortcuts. Window open and
 * close events toggle one shared flag that blocks shortcuts from opening a second window. Save,
 * load, play and export are handed to LevelManager or LevelEditor, and failures are shown in the
 * dialog window.
 */
using System;
using System.Collections;
using System.Globalization;
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.HertzLib.UI;
using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.Helpers;
using Evtenix.QuibleSphere.Levels;
using Evtenix.QuibleSphere.Levels.Export;
using Evtenix.QuibleSphere.Mods;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Evtenix.QuibleSphere.LevelEditor
{
    /// <summary>
    /// Implements IUpdate, so per-frame work happens in GameUpdate after OnEnable registers this
    /// component with UpdateManager, not in a Unity Update method.
    /// </summary>
    internal class LevelEditorUI : MonoBehaviour, IUpdate
    {
        [SerializeField] private AudioSource m_Music = null;
        [SerializeField] private GameObject m_MainObject = null;
        [SerializeField] private Button m_NewLevelButton = null;
        [SerializeField] private Button m_SaveLevelButton = null;
        [SerializeField] private Button m_LoadLevelButton = null;
        [SerializeField] private Button m_PublishLevelButton = null;
        [SerializeField] private Button m_PropertiesButton = null;
        [SerializeField] private Button m_PlayLevelButton = null;
        [SerializeField] private Button m_HelpButton = null;
        [SerializeField] private TMP_InputField m_GridSizeField = null;
        [SerializeField] private Button m_MainMenuButton = null;
        [SerializeField] private Toolbar m_EditorModeToolbar = null;
        [SerializeField] private Image m_InfoPopup = null;
        [SerializeField] private TextMeshProUGUI m_InfoPopupText = null;
        [SerializeField] private Image m_Fader = null;

        [SerializeField] private LevelEditorItemBox m_ItemBox = null;
        [SerializeField] private LevelEditorInspector m_Inspector = null;

        [SerializeField] private SaveLevelWindow m_SaveLevelWindow = null;
        [SerializeField] private LoadLevelWindow m_LoadLevelWindow = null;
        [SerializeField] private PublishLevelWindow m_PublishLevelWindow = null;
        [SerializeField] private PropertiesWindow m_PropertiesWindow = null;
        [SerializeField] private HelpWindow m_HelpWindow = null;
        [SerializeField] private ColorPickerWindow m_ColorPickerWindow = null;
        [SerializeField] private SelectObjectWindow m_SelectObjectWindow = null;
        [SerializeField] private DialogWindow m_DialogWindow = null;

        [SerializeField] private GameObject m_TakeScreenshot = null;

        /// <summary>
        /// Filled in Init; ClickItem indexes into its Objects, so item clicks only work after Init
        /// has run.
        /// </summary>
        private ObjectList m_ObjectList = null;
        /// <summary>
        /// Captured in Awake before muting, so Init can fade the music back to the volume set in
        /// the inspector.
        /// </summary>
        private float m_OriginalMusicVolume = 0;

        /// <summary>
        /// True from TakeScreenshot until StopTakingScreenshot; it gates the capture and cancel
        /// shortcuts in GameUpdate.
        /// </summary>
        private bool m_TakingScreenshot = false;
        /// <summary>
        /// Key for the grid size stored through ObscuredPrefs; SetupViews reads it with a default
        /// of 0.5 and SetGridSize writes it on every change.
        /// </summary>
        private const string LEVEL_EDITOR_GRID_PREFS = "LEVEL_EDITOR_GRID";

        /// <summary>
        /// The routine and the two tweens are kept so that a new popup can cancel a fade-out that
        /// is still pending.
        /// </summary>
        private Coroutine m_InfoBoxRoutine = null;
        private Tween m_InfoBoxTween = null;
        private Tween m_InfoBoxTextTween = null;

        private static LevelEditorUI instance = null;

        public LevelEditorItemBox ItemBox { get { return m_ItemBox; } }
        public LevelEditorInspector Inspector { get { return m_Inspector; } }

        public SaveLevelWindow SaveLevelWindow { get { return m_SaveLevelWindow; } set { m_SaveLevelWindow = value; } }
        public LoadLevelWindow LoadLevelWindow { get { return m_LoadLevelWindow; } set { m_LoadLevelWindow = value; } }
        public PublishLevelWindow PublishLevelWindow { get { return m_PublishLevelWindow; } set { m_PublishLevelWindow = value; } }
        public PropertiesWindow PropertiesWindow { get { return m_PropertiesWindow; } set { m_PropertiesWindow = value; } }
        public HelpWindow HelpWindow { get { return m_HelpWindow; } set { m_HelpWindow = value; } }

        public ColorPickerWindow ColorPickerWindow { get { return m_ColorPickerWindow; } set { m_ColorPickerWindow = value; } }
        public SelectObjectWindow SelectObjectWindow { get { return m_SelectObjectWindow; } set { m_SelectObjectWindow = value; } }
        public DialogWindow DialogWindow { get { return m_DialogWindow; } set { m_DialogWindow = value; } }

        private LevelEditorCamera Cam { get { return LevelEditorCamera.Instance; } }
        public static LevelEditorUI Instance
        {
            get
            {
                // The ! test on a Unity object is also true for a destroyed component, so a stale
                // cache is replaced by a fresh scene search; the result is null when no instance
                // exists.
                if(!instance)
                {
                    instance = FindObjectOfType<LevelEditorUI>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Checked only by the three mode hotkeys in GameUpdate; clicks on the toolbar reach
        /// OnEditorModeChanged without this check.
        /// </summary>
        public bool CanChangeMode { get; set; } = true;

        /// <summary>
        /// A single flag, not a count: any subscribed window opening clears it and any closing sets
        /// it, so after two opens and one close it is true again.
        /// </summary>
        private bool m_CanOpenWindow = true;
        /// <summary>
        /// Toolbar value saved when screenshot mode starts and restored when it ends; it stays -1
        /// until the first screenshot.
        /// </summary>
        private int m_PreviousMode = -1;

        public delegate void ItemClickEvent(ObjectData data);
        /// <summary>
        /// Raised by ClickItem with the ObjectData at the clicked index of the object list.
        /// </summary>
        public event ItemClickEvent OnItemClick;

        /// <summary>
        /// The color picker is left out of both subscription lists, so opening it neither blocks
        /// the shortcuts nor closes other windows.
        /// </summary>
        private void OnEnable()
        {
            LevelManager.OnLevelLoaded += OnLevelLoaded;
            LevelManager.OnNewLevel += OnLevelLoaded;

            UpdateManager.AddUpdate(this);

            m_SaveLevelWindow.OnWindowOpen += OnOpenWindow;
            m_LoadLevelWindow.OnWindowOpen += OnOpenWindow;
            m_PublishLevelWindow.OnWindowOpen += OnOpenWindow;
            m_PropertiesWindow.OnWindowOpen += OnOpenWindow;
            m_HelpWindow.OnWindowOpen += OnOpenWindow;
            m_SelectObjectWindow.OnWindowOpen += OnOpenWindow;
            m_DialogWindow.OnWindowOpen += OnOpenWindow;

            m_SaveLevelWindow.OnWindowClose += OnCloseWindow;
            m_LoadLevelWindow.OnWindowClose += OnCloseWindow;
            m_PublishLevelWindow.OnWindowClose += OnCloseWindow;
            m_PropertiesWindow.OnWindowClose += OnCloseWindow;
            m_HelpWindow.OnWindowClose += OnCloseWindow;
            m_SelectObjectWindow.OnWindowClose += OnCloseWindow;
            m_DialogWindow.OnWindowClose += OnCloseWindow;
        }

        private void OnDisable()
        {
            // The LevelManager events are static, so without this they would keep calling into
            // this component after the scene unloads.
            LevelManager.OnLevelLoaded -= OnLevelLoaded;
            LevelManager.OnNewLevel -= OnLevelLoaded;

            UpdateManager.RemoveUpdate(this);

            // Unity's == null is also true for destroyed objects, which may already be gone when
            // OnDisable runs during scene teardown.
            if(m_SaveLevelWindow != null)
                m_SaveLevelWindow.OnWindowOpen -= OnOpenWindow;
            if(m_LoadLevelWindow != null)
                m_LoadLevelWindow.OnWindowOpen -= OnOpenWindow;
            if(m_PublishLevelWindow != null)
                m_PublishLevelWindow.OnWindowOpen -= OnOpenWindow;
            if(m_PropertiesWindow != null)
                m_PropertiesWindow.OnWindowOpen -= OnOpenWindow;
            if(m_HelpWindow != null)
                m_HelpWindow.OnWindowOpen -= OnOpenWindow;
            if(m_SelectObjectWindow != null)
                m_SelectObjectWindow.OnWindowOpen -= OnOpenWindow;
            if(m_DialogWindow != null)
                m_DialogWindow.OnWindowOpen -= OnOpenWindow;

            if(m_SaveLevelWindow != null)
                m_SaveLevelWindow.OnWindowClose -= OnCloseWindow;
            if(m_LoadLevelWindow != null)
                m_LoadLevelWindow.OnWindowClose -= OnCloseWindow;
            if(m_PublishLevelWindow != null)
                m_PublishLevelWindow.OnWindowClose -= OnCloseWindow;
            if(m_PropertiesWindow != null)
                m_PropertiesWindow.OnWindowClose -= OnCloseWindow;
            if(m_HelpWindow != null)
                m_HelpWindow.OnWindowClose -= OnCloseWindow;
            if(m_SelectObjectWindow != null)
                m_SelectObjectWindow.OnWindowClose -= OnCloseWindow;
            if(m_DialogWindow != null)
                m_DialogWindow.OnWindowClose -= OnCloseWindow;
        }


        /// <summary>
        /// The screen starts opaque black with the music muted; only Init fades them back, so until
        /// Init is called the editor stays dark and silent.
        /// </summary>
        private void Awake()
        {
            m_Fader.color = Color.black;
            m_Fader.gameObject.SetActive(true);
            m_OriginalMusicVolume = m_Music.volume;
            m_Music.volume = 0;
        }

        public void Init()
        {
            // Must be set before the item box gets ClickItem, because that callback indexes this
            // list.
            m_ObjectList = LevelManager.Instance.ObjectList;

            SetupViews();

            m_ItemBox.Init(m_ObjectList, ClickItem);

            m_Music.DOFade(m_OriginalMusicVolume, 0.4f);
            // The fader is turned off once it is fully transparent, so the black overlay only
            // returns when the main menu fade re-enables it.
            m_Fader.DOFade(0, 0.4f).OnComplete(() =>
            {
                m_Fader.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Listeners are added, never replaced, so calling Init a second time would register every
        /// handler again and each click would run twice.
        /// </summary>
        private void SetupViews()
        {
            m_MainObject.SetActive(true);
            m_ItemBox.gameObject.SetActive(true);

            // Add listeners.
            m_NewLevelButton.onClick.AddListener(ClickNewLevel);
            m_SaveLevelButton.onClick.AddListener(ClickSaveLevel);
            m_LoadLevelButton.onClick.AddListener(ClickLoadLevel);
            m_PublishLevelButton.onClick.AddListener(ClickPublishLevel);
            m_PropertiesButton.onClick.AddListener(ClickProperties);
            m_HelpButton.onClick.AddListener(ClickHelp);
            // A lambda is used so the zero-argument click calls ClickPlayLevel with validateLevel
            // left at false.
            m_PlayLevelButton.onClick.AddListener(() => ClickPlayLevel());

            // Set the grid field value.
            SetGridSize(CodeStage.AntiCheat.Storage.ObscuredPrefs.GetFloat(LEVEL_EDITOR_GRID_PREFS, 0.5f));

            // Text that does not parse leaves the snap unchanged; parsed values go through
            // SetGridSize with the field update on, so typing 25 shows 10 after clamping.
            m_GridSizeField.onEndEdit.AddListener((string x) =>
            {
                if(x.TryFloatParse(out float result))
                    SetGridSize(result);
            });

            // Change some text.
            m_PublishLevelButton.GetComponentInChildren<TextMeshProUGUI>().text = "Export Level";

            m_MainMenuButton.onClick.AddListener(ClickMainMenu);

            m_EditorModeToolbar.OnValueChanged.AddListener(OnEditorModeChanged);
            // Kept hidden until ShowInfoPopup activates it.
            m_InfoPopup.gameObject.SetActive(false);

            m_Inspector.Initialize();

            // Each window is initialised while still active and only then hidden.
            m_SaveLevelWindow.Init();
            m_SaveLevelWindow.gameObject.SetActive(false);
            m_LoadLevelWindow.Init();
            m_LoadLevelWindow.gameObject.SetActive(false);
            m_PublishLevelWindow.Init();
            m_PublishLevelWindow.gameObject.SetActive(false);
            m_PropertiesWindow.Init();
            m_PropertiesWindow.gameObject.SetActive(false);
            m_HelpWindow.Init();
            m_HelpWindow.gameObject.SetActive(false);
            m_ColorPickerWindow.Init();
            m_ColorPickerWindow.gameObject.SetActive(false);
            m_SelectObjectWindow.Init();
            m_SelectObjectWindow.gameObject.SetActive(false);
            m_DialogWindow.Init();
            m_DialogWindow.gameObject.SetActive(false);

            m_TakeScreenshot.SetActive(false);

            // Seeds the save name and properties from an empty LevelData, so gravity starts at
            // -9.81 through the zero check in OnLevelLoaded.
            OnLevelLoaded(new LevelData());
        }

        public void GameUpdate()
        {
            // The three mode keys set the toolbar value, which fires OnValueChanged and reaches
            // LevelEditor.SetMode through OnEditorModeChanged.
            if(GameInputManager.GetButtonDown("LE Change Mode 1") && CanChangeMode)
            {
                m_EditorModeToolbar.Value = 0;
            }

            if(GameInputManager.GetButtonDown("LE Change Mode 2") && CanChangeMode)
            {
                m_EditorModeToolbar.Value = 1;
            }

            if(GameInputManager.GetButtonDown("LE Change Mode 3") && CanChangeMode)
            {
                m_EditorModeToolbar.Value = 2;
            }

            // Steps by 0.5 from 0.5 upward and by 0.1 below that, e.g. 0.2 becomes 0.3 and 1.0
            // becomes 1.5; the clamp in SetGridSize caps the result at 10.
            if(GameInputManager.GetButtonDown("Increase Grid") && LevelEditor.Instance.SnapSettings.MoveSnapX < 10)
            {
                float gridSize = LevelEditor.Instance.SnapSettings.MoveSnapX;

                if(gridSize >= 0.5f)
                    gridSize += 0.5f;
                else
                    gridSize += 0.1f;

                SetGridSize(gridSize);
            }

            // Uses > 0.5 where increase uses >= 0.5, so from exactly 0.5 a decrease goes to 0.4
            // while an increase goes to 1.0; the clamp keeps the lower end at 0, which turns
            // snapping off.
            if(GameInputManager.GetButtonDown("Decrease Grid") && LevelEditor.Instance.SnapSettings.MoveSnapX > 0)
            {
                float gridSize = LevelEditor.Instance.SnapSettings.MoveSnapX;

                if(gridSize > 0.5f)
                    gridSize -= 0.5f;
                else
                    gridSize -= 0.1f;

                SetGridSize(gridSize);
            }

            // The same key also ends screenshot mode below, but m_CanOpenWindow is false during
            // that mode, so only the screenshot branch runs then.
            if(GameInputManager.GetButtonDown("LE Stop Playing") && LevelEditor.Instance.PlayingLevel == false && m_CanOpenWindow)
            {
                ClickMainMenu();
            }

            // Quick-saves when the save window already holds a name for which a level exists;
            // otherwise it opens the save window so a name can be chosen.
            if(GameInputManager.GetModifierKey() && GameInputManager.GetButtonDown("LE Save Level") && Cam.CameraState == LevelEditorCamera.ViewTool.None && m_CanOpenWindow && LevelEditor.Instance.PlayingLevel == false)
            {
                if(!string.IsNullOrWhiteSpace(m_SaveLevelWindow.LevelName) && LevelManager.DoesLevelExist(m_SaveLevelWindow.LevelName))
                    Save(m_SaveLevelWindow.LevelName);
                else
                    ClickSaveLevel();
            }

            if(GameInputManager.GetButtonDown("LE Stop Playing") && m_TakingScreenshot)
            {
                StopTakingScreenshot();
            }

            // The publish window receives the capture first; StopTakingScreenshot then restores
            // the editor and reopens that window.
            if(GameInputManager.GetButtonDown("LE Take Screenshot") && m_TakingScreenshot)
            {
                m_PublishLevelWindow.TakeScreenshot();

                StopTakingScreenshot();
            }

            if(GameInputManager.GetModifierKey() && GameInputManager.GetButtonDown("LE New Level") && Cam.CameraState == LevelEditorCamera.ViewTool.None && m_CanOpenWindow)
            {
                ClickNewLevel();
            }

            if(GameInputManager.GetModifierKey() && GameInputManager.GetButtonDown("LE Open Level") && Cam.CameraState == LevelEditorCamera.ViewTool.None && m_CanOpenWindow)
            {
                ClickLoadLevel();
            }

            if(GameInputManager.GetModifierKey() && GameInputManager.GetButtonDown("LE Properties") && Cam.CameraState == LevelEditorCamera.ViewTool.None && m_CanOpenWindow)
            {
                ClickProperties();
            }
        }

        /// <summary>
        /// Clamps to 0–10 and applies one value to all three axes; 0 disables move snapping. The
        /// clamped value is stored on every call, and each call shown here leaves updateField at
        /// true.
        /// </summary>
        private void SetGridSize(float value, bool updateField = true)
        {
            value = Mathf.Clamp(value, 0, 10);
            LevelEditor.Instance.SnapSettings.EnableMoveSnap = value > 0;
            LevelEditor.Instance.SnapSettings.MoveSnapX = value;
            LevelEditor.Instance.SnapSettings.MoveSnapY = value;
            LevelEditor.Instance.SnapSettings.MoveSnapZ = value;

            if(updateField)
                OnChangeGrid(value);

            CodeStage.AntiCheat.Storage.ObscuredPrefs.SetFloat(LEVEL_EDITOR_GRID_PREFS, value);
        }

        /// <summary>
        /// Used for both loaded and new levels; a gravity of 0 is treated as unset and replaced by
        /// -9.81.
        /// </summary>
        private void OnLevelLoaded(LevelData data)
        {
            m_SaveLevelWindow.SetSaveNameField(data.LevelName);
            m_PropertiesWindow.LevelTime = data.LevelTime;
            m_PropertiesWindow.Gravity = data.Gravity != 0 ? data.Gravity : -9.81f;
            m_PropertiesWindow.StartJumps = data.StartJumps;
        }

        private void ClickNewLevel()
        {
            // The trailing null means that choosing No only closes the dialog.
            m_DialogWindow.ShowDialog("New level", "Are you sure you want to make a new level? Any unsaved changes will be lost!", "Yes", "No",
                delegate
                {
                    OnConfirmNewLevel();
                }, null);
        }

        private void ClickSaveLevel()
        {
            m_SaveLevelWindow.Show(false, new Color(0, 0, 0, 0.8f));
        }

        private void ClickLoadLevel()
        {
            // The saved-level list is read each time the window opens, so levels saved since the
            // last open appear.
            string[] savedLevels = LevelManager.GetSavedLevels();

            m_LoadLevelWindow.Show(false, new Color(0, 0, 0, 0.8f), savedLevels);
        }

        private void ClickPublishLevel()
        {
            m_PublishLevelWindow.Show(false, new Color(0, 0, 0, 0.8f));
        }

        private void ClickProperties()
        {
            m_PropertiesWindow.Show(false, new Color(0, 0, 0, 0.8f));
        }

        private void ClickHelp()
        {
            m_HelpWindow.Show(false, new Color(0, 0, 0, 0.8f));
        }

        private void ClickMainMenu()
        {
            m_DialogWindow.ShowDialog("Main menu", "Are you sure you want to go to the main menu? Any unsaved changes will be lost!", "Yes", "No",
                delegate
                {
                    OnConfirmMainMenu();
                }, null);
        }

        private void OnChangeGrid(float value)
        {
            // Values under 0.01 are shown as 0, so a tiny leftover from the 0.1 steps is not
            // displayed in exponent form.
            if(value < 0.01f)
            {
                m_GridSizeField.SetTextWithoutNotify("0");
                return;
            }

            // Writes the text without raising the field's change notification, and invariant
            // culture keeps the decimal point a period in every locale.
            m_GridSizeField.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture));
        }

        private void OnConfirmMainMenu()
        {
            m_Music.DOFade(0, 0.4f);
            // The fader has to be reactivated first, because Init turned it off after the opening
            // fade.
            m_Fader.gameObject.SetActive(true);
            // The scene switches only after the 0.4 s fade completes, in step with the music fade
            // started above.
            m_Fader.DOFade(1, 0.4f).OnComplete(() =>
            {
                SceneManager.LoadScene("MainMenu");
            });
        }

        private void OnConfirmNewLevel()
        {
            LevelManager.Instance.NewLevel();
        }

        private void ClickItem(int index)
        {
            // The index comes from the item box and is used directly as a position in
            // ObjectList.Objects.
            OnItemClick?.Invoke(m_ObjectList.Objects[index]);
        }

        public void Save(string levelName)
        {
            try
            {
                // Level time, gravity and start jumps come from the properties window, so edits
                // made there are saved without reopening it.
                LevelManager.Instance.SaveLevel(levelName, m_PropertiesWindow.LevelTime, m_PropertiesWindow.Gravity, m_PropertiesWindow.StartJumps);

                ShowInfoPopup("Save Successful");
            }
            catch(Exception ex)
            {
                // Any exception from saving becomes a dialog showing its message, and the success
                // popup is skipped.
                m_DialogWindow.ShowDialog("Can't save level!", ex.Message, "OK", null);
                return;
            }
        }

        public void LoadLevel(string path)
        {
            try
            {
                LevelManager.Instance.LoadLevel(path);
                // The load window is dismissed whether loading succeeds or fails; on failure the
                // error dialog opens after it.
                m_LoadLevelWindow.Dismiss();
            }
            catch(Exception ex)
            {
                m_LoadLevelWindow.Dismiss();
                m_DialogWindow.ShowDialog("Can't load level!", ex.Message, "OK", null);
                return;
            }
        }

        public async void PublishLevel(string levelName, string description, string author, byte[] previewImageBytes)
        {
            // Scans every LevelEditorObject in the scene: a SpawnpointBlock component counts as a
            // spawn point and the Finish tag as a finish. Because of the else, an object with a
            // SpawnpointBlock is never also counted as a finish.
            LevelEditorObject[] allObjects = Object.FindObjectsOfType<LevelEditorObject>();

            bool hasSpawnPoint = false;
            bool hasFinishPoint = false;
            for(int i = 0; i < allObjects.Length; i++)
            {
                if(allObjects[i].GetComponent<SpawnpointBlock>())
                    hasSpawnPoint = true;
                else if(allObjects[i].CompareTag("Finish"))
                    hasFinishPoint = true;
            }

            // The spawn point is checked first, so a level missing both reports only the spawn
            // point.
            if(!hasSpawnPoint)
            {
                DialogWindow.ShowDialog("Incomplete level", "There is no spawn level in the level!", "OK", null);
                return;
            }

            if(!hasFinishPoint)
            {
                DialogWindow.ShowDialog("Incomplete level", "There is no finish block in the level!", "OK", null);
                return;
            }

            // Export uses the current values of the properties window.
            LevelManager.Instance.ExportLevel(levelName, description, author, PropertiesWindow.LevelTime, PropertiesWindow.Gravity, PropertiesWindow.StartJumps, string.Empty);
        }

        public void ClickPlayLevel(bool validateLevel = false)
        {
            try
            {
                // Both windows are dismissed before play starts, and the editor UI is hidden only
                // if StartPlayLevel returns without throwing.
                m_SaveLevelWindow.Dismiss();
                m_LoadLevelWindow.Dismiss();
                LevelEditor.Instance.StartPlayLevel(validateLevel);
                m_MainObject.SetActive(false);
            }
            catch(LevelEditorException ex)
            {
                m_MainObject.SetActive(true);
                m_DialogWindow.ShowDialog("Can't play level!", ex.Message, "OK", delegate
                {
                    // In a validation run, closing the error dialog reopens the publish window.
                    if(validateLevel)
                        ClickPublishLevel();
                });

                return;
            }
        }

        /// <summary>
        /// Restores the editor UI and, after a validation run, returns to the publish window.
        /// </summary>
        public void StopPlayLevel(bool validatingLevel)
        {
            m_MainObject.SetActive(true);

            if(validatingLevel)
                ClickPublishLevel();
        }

        private void OnEditorModeChanged(int value)
        {
            LevelEditor.Instance.SetMode(value);
        }

        /// <summary>
        /// Enters screenshot mode: saves the mode, hides the UI, blocks windows and mode hotkeys,
        /// hides the GL overlay, switches the ground grid and sets mode -1.
        /// </summary>
        public void TakeScreenshot()
        {
            m_PreviousMode = m_EditorModeToolbar.Value;

            m_MainObject.SetActive(false);
            m_TakeScreenshot.SetActive(true);
            m_CanOpenWindow = false;
            CanChangeMode = false;
            m_TakingScreenshot = true;
            LevelEditorGL.Toggle(false);
            GroundGrid.Instance.CurrentGrid = GroundGrid.GridType.Normal;

            LevelEditor.Instance.SetMode(-1);

            // XOR flips culling-mask bit 1 (value 2) and removes that layer only if it was
            // visible; StopTakingScreenshot sets it again with OR.
            Cam.Camera.cullingMask ^= 2;
        }

        /// <summary>
        /// Undoes TakeScreenshot step by step and reopens the publish window, whether the capture
        /// was taken or cancelled.
        /// </summary>
        public void StopTakingScreenshot()
        {
            m_MainObject.SetActive(true);
            m_TakeScreenshot.SetActive(false);

            m_PublishLevelWindow.Show(false, new Color(0, 0, 0, 0.8f));

            m_CanOpenWindow = true;
            CanChangeMode = true;
            m_TakingScreenshot = false;
            LevelEditorGL.Toggle(true);
            GroundGrid.Instance.CurrentGrid = GroundGrid.GridType.LevelEditor;

            LevelEditor.Instance.SetMode(m_PreviousMode);

            Cam.Camera.cullingMask |= 2;
        }

        public void ShowInfoPopup(string message)
        {
            // Cancelling the pending routine and both fades lets a repeated call restart the 1.5 s
            // timer at full opacity instead of fading out early.
            if(m_InfoBoxRoutine != null)
            {
                StopCoroutine(m_InfoBoxRoutine);
                m_InfoBoxRoutine = null;

                m_InfoBoxTween?.Kill();
                m_InfoBoxTween = null;

                m_InfoBoxTextTween?.Kill();
                m_InfoBoxTextTween = null;
            }

            // Colours are reset because an earlier fade may have left both at zero alpha.
            m_InfoPopup.color = new Color(0, 0, 0, 0.7f);

            m_InfoPopupText.color = Color.white;
            m_InfoPopupText.text = message;

            m_InfoPopup.gameObject.SetActive(true);

            m_InfoBoxRoutine = StartCoroutine(ShowInfoPopupRoutine());
        }

        /// <summary>
        /// The popup stays fully visible for 1.5 s, then text and background fade over 0.6 s, about
        /// 2.1 s in all, and it is deactivated at the end.
        /// </summary>
        private IEnumerator ShowInfoPopupRoutine()
        {
            yield return new WaitForSeconds(1.5f);

            m_InfoBoxTextTween = m_InfoPopupText.DOFade(0, 0.6f);
            m_InfoBoxTween = m_InfoPopup.DOFade(0, 0.6f).OnComplete(() =>
            {
                m_InfoPopup.gameObject.SetActive(false);
            });
        }

        private void OnCloseWindow()
        {
            m_CanOpenWindow = true;
        }

        /// <summary>
        /// Opening any subscribed window also dismisses the color picker, so it does not stay open
        /// on top of the new window.
        /// </summary>
        private void OnOpenWindow()
        {
            m_ColorPickerWindow.Dismiss();
            m_CanOpenWindow = false;
        }
    }
}
