/*
 * Keeps one persistent settings object for the game and builds the settings menu that edits it. On
 * Start, the saved JSON file is loaded and checked, or defaults are used if there is none. The
 * usable screen resolutions are then gathered, and a control is cloned from disabled template
 * prefabs for each setting. The loaded values are pushed straight into the audio mixers, vsync and
 * the bloom post-process effect. Each change writes into the shared static Settings object and
 * sets a flag, and LateUpdate turns that flag into at most one OnSettingsChanged event per frame.
 * The file and the controller maps are saved only when the back button is accepted.
 */
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// A singleton that manages the game's settings and displays them on a UI.
    /// </summary>
    internal class SettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Signature of OnClickBack, which listeners use to react when the menu is closed.
        /// </summary>
        public delegate void ClickEvent();
        /// <summary>
        /// Signature of OnSettingsChanged; listeners receive the shared Settings instance itself.
        /// </summary>
        public delegate void SettingsEvent(Settings settings);

        /// <summary>
        /// The settings view.
        /// </summary>
        [SerializeField]
        private RectTransform m_SettingsView;

        /// <summary>
        /// The minimum resolution allowed.
        /// </summary>
        [SerializeField]
        private Vector2 m_MinimumScreenResolution = new Vector2(800, 400);
        /// <summary>
        /// The button to click when you want to go back/close the settings window.
        /// </summary>
        [SerializeField]
        private Button m_BackButton;

        /// <summary>
        /// The post processing profile to change.
        /// </summary>
        [SerializeField]
        private PostProcessProfile m_Effects;

        /// <summary>
        /// Each group's audioMixer gets one exposed parameter set from a volume callback:
        /// MasterVolume, MusicVolume or EffectsVolume.
        /// </summary>
        [SerializeField] private AudioMixerGroup m_MasterMix;
        [SerializeField] private AudioMixerGroup m_MusicMix;
        [SerializeField] private AudioMixerGroup m_EffectsMix;

        /// <summary>
        /// Template prefabs placed under the menu's content parent. Start disables them, and the
        /// Create methods clone them into that same parent, so the clones follow the templates in
        /// order.
        /// </summary>
        [SerializeField]
        private SettingsHeader m_HeaderPrefab;
        [SerializeField]
        private SettingsToggle m_TogglePrefab;
        [SerializeField]
        private SettingsDropdown m_DropdownPrefab;
        [SerializeField]
        private SettingsSlider m_SliderPrefab;
        [SerializeField]
        private Button m_ButtonPrefab;

        /// <summary>
        /// Remapping section, which receives the controller sensitivity slider and the back button
        /// in SetupSettings. Its start and finish events block the back button while a remap is
        /// running.
        /// </summary>
        [SerializeField]
        private SettingsRemapControllers m_Remapping;

        /// <summary>
        /// The RectTransform of the settings view.
        /// </summary>
        public RectTransform SettingsView { get { return m_SettingsView; } set { m_SettingsView = value; } }

        /// <summary>
        /// Cleared while a control remap is in progress so that OnPressBack ignores presses.
        /// </summary>
        private bool m_CanGoBack = true;

        /// <summary>
        /// If true, it should switch fullscreen mode directly.
        /// </summary>
        private bool m_ShouldFullscreen;

        /// <summary>
        /// The resolution that you want to apply.
        /// </summary>
        private Resolution m_TargetResolution = new Resolution() { width = 800, height = 600 };
        /// <summary>
        /// A collection of all the resolutions currently valid.
        /// </summary>
        private List<Resolution> m_ValidResolutions = new List<Resolution>();

        // These are here to make sure we don't destroy the object if we want to.
        private bool m_Destroy = false;

        /// <summary>
        /// Is the settings menu shown or not?
        /// </summary>
        private bool settingsActive = false;
        /// <summary>
        /// True if the settings changed the previous frame.
        /// </summary>
        private bool settingsChanged = false;
        /// <summary>
        /// The time that the user can press the back button again. Prevents pressing it multiple times by accident.
        /// </summary>
        private float m_CanGoBackTime;
        
        /// <summary>
        /// The minimum allowed mouse sensitivity.
        /// </summary>
        private const float MIN_MOUSE_SENSITIVITY = 1.0f;
        /// <summary>
        /// The maximum allowed mouse sensitivity.
        /// </summary>
        private const float MAX_MOUSE_SENSITIVITY = 20.0f;
        /// <summary>
        /// The default mouse sensitivity.
        /// </summary>
        private const float DEFAULT_MOUSE_SENSITIVITY = 6.0f;
        /// <summary>
        /// The minimum FOV.
        /// </summary>
        private const float MIN_FOV = 40.0f;
        /// <summary>
        /// The maximum FOV.
        /// </summary>
        private const float MAX_FOV = 60.0f;
        /// <summary>
        /// The default FOV.
        /// </summary>
        private const float DEFAULT_FOV = 50.0f;
        /// <summary>
        /// The minimum audio volume.
        /// </summary>
        private const float MIN_VOLUME = 0.0f;
        /// <summary>
        /// The maximum audio volume.
        /// </summary>
        private const float MAX_VOLUME = 1.0f;
        /// <summary>
        /// The default audio volume.
        /// </summary>
        private const float DEFAULT_VOLUME = 1.0f;

        /// <summary>
        /// The current settings. This doesn't have to be the same as the applied settings.
        /// Those will be applied once you leave the settings menu.
        /// </summary>
        private static Settings m_Settings;
        /// <summary>
        /// The current settings.
        /// </summary>
        public static Settings CurrentSettings
        {
            get
            {
                // Lazily falls back to defaults when another script reads the settings before
                // Start has run LoadSettings.
                if (m_Settings == null)
                {
                    m_Settings = GetStandardSettings();
                }

                return m_Settings;
            }
        }

        /// <summary>
        /// Called when the back button is pressed.
        /// </summary>
        public static event ClickEvent OnClickBack;
        /// <summary>
        /// Called when the settings has changed.
        /// </summary>
        public static event SettingsEvent OnSettingsChanged;

        /// <summary>
        /// The location to the settings file.
        /// </summary>
        private string SettingsLocation { get { return Application.persistentDataPath + "/settings.json"; } }

        /// <summary>
        /// The first selectable item in our settings menu. 
        /// </summary>
        private Selectable m_FirstSelectable;
        /// <summary>
        /// The last object that was selected.
        /// </summary>
        private GameObject m_LastSelected;

        /// <summary>
        /// The instance. 
        /// </summary>
        public static SettingsManager Instance { get; private set; }

        /// <summary>
        /// Keeps the first instance across scene loads. A later duplicate marks itself with
        /// m_Destroy so its Start skips loading and UI building.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                m_Destroy = true;
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            // Subscribed only while enabled. OnDisable removes the same handlers so the static
            // events never call back into a disabled manager.
            GameInputManager.OnDeviceChange += OnControllerChanged;

            SettingsRemapControllers.OnStartRemap += OnStartRemapping;
            SettingsRemapControllers.OnFinishRemap += OnFinishRemapping;
        }

        private void OnDisable()
        {
            GameInputManager.OnDeviceChange -= OnControllerChanged;

            SettingsRemapControllers.OnStartRemap -= OnStartRemapping;
            SettingsRemapControllers.OnFinishRemap -= OnFinishRemapping;
        }

        private void LateUpdate()
        {
            // If the settings changed during the last frame, call the OnSettingsChanged event.
            if (settingsChanged)
            {
                // The flag is cleared before the event is raised. If a handler changes settings
                // during the event, that change still fires next frame.
                settingsChanged = false;

                // Batches every change made during a frame into one event. For example,
                // SetupSettings calls about a dozen handlers in Start, but listeners get only one
                // notification, in the first LateUpdate.
                OnSettingsChanged?.Invoke(m_Settings);
            }
        }

        private void OnControllerChanged(InputDevice device)
        {
            // Reacts only while the menu is open and visible. Switching to a controller then gives
            // the gamepad a focused control to navigate from.
            if (gameObject.activeInHierarchy && settingsActive)
            {
                if (device == InputDevice.Controller)
                {
                    GetLastSelected();
                    Select();
                }
            }
        }

        /// <summary>
        /// Shows the settings menu.
        /// </summary>
        public void Show()
        {
            settingsActive = true;

            // Mouse users get no initial selection. A controller needs a focused control, or it
            // has nothing to move from.
            if (GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                m_FirstSelectable.Select();
            }
        }

        /// <summary>
        /// Selects the last selected item with the controller.
        /// </summary>
        public void Select()
        {
            if (GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                // GetLastSelected returns m_FirstSelectable, so this focuses the Fullscreen
                // toggle.
                GetLastSelected().Select();
            }
        }

        private void Start()
        {
            // A duplicate destroyed in Awake must not load the file or build a second copy of the
            // UI.
            if (m_Destroy) { return; }

            // Load the settings from the file.
            LoadSettings();

            #region Disable Prefabs
            // The templates stay in the hierarchy only as sources for cloning, so they are hidden
            // before any clones are made.
            m_HeaderPrefab.gameObject.SetActive(false);
            m_TogglePrefab.gameObject.SetActive(false);
            m_DropdownPrefab.gameObject.SetActive(false);
            m_SliderPrefab.gameObject.SetActive(false);
            m_ButtonPrefab.gameObject.SetActive(false);
            #endregion

            // Must run before SetupSettings, which builds the resolution dropdown from
            // m_ValidResolutions.
            GetValidResolutions();

            SetupSettings();
        }

        private void LoadSettings()
        {
            // With no file present, defaults are used in memory. The file is first created when
            // the back button saves.
            if (File.Exists(SettingsLocation))
            {
                m_Settings = ReadSettingsFromJson(File.ReadAllText(SettingsLocation));
            }
            else
            {
                m_Settings = GetStandardSettings();
            }
        }

        /// <summary>
        /// Out-of-range values are reset one field at a time, and the rest of the file is kept. For
        /// example, a stored FOV of 75 becomes 50 while the volumes stay as saved. A property
        /// missing from the JSON keeps its default of 0: a missing MouseSensitivity reads 0, is
        /// below 1 and becomes 6. A missing ControllerSensitivity keeps its initializer value of
        /// 10.
        /// </summary>
        private Settings ReadSettingsFromJson(string json)
        {
            Settings settingsFromFile = null;

            try
            {
                settingsFromFile = JsonConvert.DeserializeObject<Settings>(json);
                // A JSON text of "null" deserializes to null without throwing, so it is handled
                // separately from malformed JSON.
                if (settingsFromFile == null)
                {
                    return GetStandardSettings();
                }

                if (settingsFromFile.MouseSensitivity < MIN_MOUSE_SENSITIVITY || settingsFromFile.MouseSensitivity > MAX_MOUSE_SENSITIVITY)
                {
                    settingsFromFile.MouseSensitivity = DEFAULT_MOUSE_SENSITIVITY;
                }

                if (settingsFromFile.FOV < MIN_FOV || settingsFromFile.FOV > MAX_FOV)
                {
                    settingsFromFile.FOV = DEFAULT_FOV;
                }

                if (settingsFromFile.MasterVolume < MIN_VOLUME || settingsFromFile.MasterVolume > MAX_VOLUME)
                {
                    settingsFromFile.MasterVolume = DEFAULT_VOLUME;
                }

                if (settingsFromFile.MusicVolume < MIN_VOLUME || settingsFromFile.MusicVolume > MAX_VOLUME)
                {
                    settingsFromFile.MusicVolume = DEFAULT_VOLUME;
                }

                if (settingsFromFile.EffectsVolume < MIN_VOLUME || settingsFromFile.EffectsVolume > MAX_VOLUME)
                {
                    settingsFromFile.EffectsVolume = DEFAULT_VOLUME;
                }
            }
            catch (JsonReaderException)
            {
                // Malformed text that makes the JSON reader throw falls back to a complete set of
                // defaults.
                settingsFromFile = GetStandardSettings();
            }

            return settingsFromFile;
        }

        /// <summary>
        /// Static so that the static CurrentSettings getter can use it. ControllerSensitivity isn't
        /// set here and keeps its initializer value of 10.
        /// </summary>
        private static Settings GetStandardSettings()
        {
            return new Settings()
            {
                EnableVSync = true,
                EnableBloom = true,
                EnableCameraSmooth = true,
                InvertCamera = false,
                EnableVibrations = true,
                ColorBlindMode = false,
                UnlockCursor = false,
                MouseSensitivity = DEFAULT_MOUSE_SENSITIVITY,
                FOV = DEFAULT_FOV,
                MasterVolume = DEFAULT_VOLUME,
                MusicVolume = DEFAULT_VOLUME,
                EffectsVolume = DEFAULT_VOLUME,
            };
        }

        /// <summary>
        /// Overwrites the whole file with the current m_Settings, including changes not yet
        /// announced through OnSettingsChanged.
        /// </summary>
        private void WriteSettings()
        {
            // Create the directory if it doesn't exist.
            if (!Directory.Exists(Application.persistentDataPath))
            {
                Directory.CreateDirectory(Application.persistentDataPath);
            }

            File.WriteAllText(SettingsLocation, JsonConvert.SerializeObject(m_Settings));
        }

        /// <summary>
        /// Copying only width and height drops the refresh rate, so Distinct merges modes that
        /// differ only in refresh. For example, 1920x1080 at 60 Hz and 1920x1080 at 144 Hz become
        /// one entry. The list order follows Screen.resolutions.
        /// </summary>
        private void GetValidResolutions()
        {
            // Select all resolutions and remove any duplicates.
            Resolution[] resolutions = Screen.resolutions.Select(r => new Resolution() { width = r.width, height = r.height }).Distinct().ToArray();

            // Get all valid resolutions that was found from above.
            for (int i = 0; i < resolutions.Length; i++)
            {
                // If resolution is larger or equal to the minimum, add it.
                if (resolutions[i].width >= m_MinimumScreenResolution.x && resolutions[i].height >= m_MinimumScreenResolution.y)
                {
                    // Both dimensions must meet the minimum. With the default 800x400, 640x480 is
                    // rejected for its width, and 800x600 is kept.
                    m_ValidResolutions.Add(resolutions[i]);
                }
            }
        }

        /// <summary>
        /// Wired to the back button in SetupSettings. Both gates must pass: no remap in progress,
        /// and the short cooldown after the last remap has ended.
        /// </summary>
        public void OnPressBack()
        {
            if (m_CanGoBack)
            {
                // See OnFinishRemapping: if a remap finishes at Time.time 12.0, a back press is
                // accepted from 12.1 onward.
                if (Time.time >= m_CanGoBackTime)
                {
                    settingsActive = false;

                    GetLastSelected();

                    // Listeners are told before the file and controller maps are written, so the
                    // saving steps run after the listeners return.
                    OnClickBack?.Invoke();

                    WriteSettings();

                    m_Remapping.SaveControllerMaps();
                }
            }
        }

        /// <summary>
        /// Returns the Fullscreen toggle, set as m_FirstSelectable in SetupSettings.
        /// </summary>
        private Selectable GetLastSelected()
        {
            return m_FirstSelectable;
        }

        /// <summary>
        /// Sets up all the UI.
        /// </summary>
        private void SetupSettings()
        {
            #region General
            CreateHeader("Graphics");

            // The first control created becomes the entry point for controller focus and the top
            // of the navigation chain.
            m_FirstSelectable = CreateToggle("Fullscreen", Screen.fullScreen, OnFullscreenChanged);
            string[] resolutionOptions = new string[m_ValidResolutions.Count];

            // Stays 0 if the current screen size isn't in the list. The dropdown then shows the
            // first entry, and m_TargetResolution keeps its 800x600 initializer. For example, a
            // 1366x768 window that matches an entry selects that index and makes it the target.
            int currentResIndex = 0;
            for (int i = 0; i < m_ValidResolutions.Count; i++)
            {
                resolutionOptions[i] = m_ValidResolutions[i].width + "x" + m_ValidResolutions[i].height;
                if (m_ValidResolutions[i].width == Screen.width)
                {
                    if (m_ValidResolutions[i].height == Screen.height)
                    {
                        currentResIndex = i;
                        m_TargetResolution = m_ValidResolutions[i];
                    }
                }
            }

            // The option strings follow m_ValidResolutions in order, so a dropdown index maps
            // straight back to a list entry in OnResolutionChanged.
            TMP_Dropdown resolutions = CreateDropdown("Resolution", currentResIndex, OnResolutionChanged, resolutionOptions);
            Button resolution = CreateButton("Apply Resolution", OnClickApplyResolution);

            Toggle vSync = CreateToggle("Enable Vsync", m_Settings.EnableVSync, OnToggleVsync);
            Toggle bloom = CreateToggle("Enable Bloom", m_Settings.EnableBloom, OnToggleBloom);
            // wholeNumbers is true, so the field of view moves in whole degrees from 40 to 60.
            Slider fov = CreateSlider("Field Of View", MIN_FOV, MAX_FOV, m_Settings.FOV, true, OnChangeFOV);
            Toggle colorblind = CreateToggle("Color Blind Mode", m_Settings.ColorBlindMode, OnToggleColorBlindMode);

            // Runs the handlers once with the loaded values. This way vsync, bloom and the rest
            // take effect at startup, not only after the user moves a control.
            OnToggleVsync(m_Settings.EnableVSync);
            OnToggleBloom(m_Settings.EnableBloom);
            OnChangeFOV(m_Settings.FOV);
            OnToggleColorBlindMode(m_Settings.ColorBlindMode);

            CreateSpace();
            #endregion

            #region Audio
            CreateHeader("Audio");

            Slider masterVolume = CreateSlider("Master Volume", MIN_VOLUME, MAX_VOLUME, m_Settings.MasterVolume, false, OnMasterVolumeChanged);
            Slider musicVolume = CreateSlider("Music Volume", MIN_VOLUME, MAX_VOLUME, m_Settings.MusicVolume, false, OnMusicVolumeChanged);
            Slider effectsVolume = CreateSlider("Effects Volume", MIN_VOLUME, MAX_VOLUME, m_Settings.EffectsVolume, false, OnSoundEffectsVolumeChanged);
            
            // Sets the mixer parameters from the saved volumes. Without this, the mixers keep
            // their asset values until a slider moves.
            OnMasterVolumeChanged(m_Settings.MasterVolume);
            OnMusicVolumeChanged(m_Settings.MusicVolume);
            OnSoundEffectsVolumeChanged(m_Settings.EffectsVolume);

            CreateSpace();
            #endregion

            #region Controls
            CreateHeader("Controls");

            Toggle cameraSmooth = CreateToggle("Camera Smoothing", m_Settings.EnableCameraSmooth, OnToggleCameraSmooth);
            Toggle cameraInvert = CreateToggle("Invert Camera", m_Settings.InvertCamera, OnToggleInvertCamera);
            Toggle vibration = CreateToggle("Controller Vibrations", m_Settings.EnableVibrations, OnToggleControllerVibration);
            Toggle cursorUnlock = CreateToggle("Unlock Cursor", m_Settings.UnlockCursor, OnToggleUnlockCursor);
            Slider mouseSensitivity = CreateSlider("Mouse Sensitivity", MIN_MOUSE_SENSITIVITY, MAX_MOUSE_SENSITIVITY, m_Settings.MouseSensitivity, false, OnMouseSensitivityChanged);
            // Range 1 to 30 is set only here. The lambda writes the value and raises the change,
            // as the named handlers do.
            Slider controllerSensitivity = CreateSlider("Controller Sensitivity", 1.0f, 30.0f, m_Settings.ControllerSensitivity, false, (float x) => { m_Settings.ControllerSensitivity = x; RaiseSettingsChanged(); });

            CreateHeader("Controls Remapping");
            m_Remapping.Initialize(controllerSensitivity, m_BackButton);

            OnToggleCameraSmooth(m_Settings.EnableCameraSmooth);
            OnToggleInvertCamera(m_Settings.InvertCamera);
            OnToggleControllerVibration(m_Settings.EnableVibrations);
            OnToggleUnlockCursor(m_Settings.UnlockCursor);
            #endregion

            #region Navigation
            // Builds one vertical chain for controller navigation. The top control has no up
            // target, and each control points up to the one before it and down to the one after.
            m_FirstSelectable.navigation = CreateNavigation(m_FirstSelectable, null, resolutions);
            resolutions.navigation = CreateNavigation(resolutions, m_FirstSelectable, resolution);
            resolution.navigation = CreateNavigation(resolution, resolutions, vSync);
            vSync.navigation = CreateNavigation(vSync, resolution, bloom);
            bloom.navigation = CreateNavigation(bloom, vSync, fov);
            fov.navigation = CreateNavigation(fov, bloom, colorblind);
            colorblind.navigation = CreateNavigation(colorblind, fov, masterVolume);
            masterVolume.navigation = CreateNavigation(masterVolume, colorblind, musicVolume);
            musicVolume.navigation = CreateNavigation(musicVolume, masterVolume, effectsVolume);
            effectsVolume.navigation = CreateNavigation(effectsVolume, musicVolume, cameraSmooth);
            cameraSmooth.navigation = CreateNavigation(cameraSmooth, effectsVolume, cameraInvert);
            cameraInvert.navigation = CreateNavigation(cameraInvert, cameraSmooth, vibration);
            vibration.navigation = CreateNavigation(vibration, cameraInvert, cursorUnlock);
            cursorUnlock.navigation = CreateNavigation(cursorUnlock, vibration, mouseSensitivity);
            mouseSensitivity.navigation = CreateNavigation(mouseSensitivity, cursorUnlock, controllerSensitivity);
            // The chain continues into the remapping section, so the remapping component must be
            // initialized before this point.
            controllerSensitivity.navigation = CreateNavigation(controllerSensitivity, mouseSensitivity, m_Remapping.FirstSelectable);
            #endregion

            // Added after all controls are built, so a back press can't reach OnPressBack before
            // setup has finished.
            m_BackButton.onClick.AddListener(OnPressBack);

            MusicEntity.Play();
        }

        private void OnToggleUnlockCursor(bool value)
        {
            m_Settings.UnlockCursor = value;

            RaiseSettingsChanged();
        }

        /// <summary>
        /// Navigation is a struct. The modified copy must be assigned back to target.navigation, as
        /// the callers do, or the change is lost.
        /// </summary>
        private Navigation CreateNavigation(Selectable target, Selectable up, Selectable down)
        {
            Navigation navigation = target.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;
            return navigation;
        }

        #region Settings Changed Callbacks
        private void OnSoundEffectsVolumeChanged(float value)
        {
            m_Settings.EffectsVolume = value;
            // The linear slider value from 0 to 1 is converted with GameMath.VolumeToDB before it
            // is set on the mixer's exposed "EffectsVolume" parameter.
            m_EffectsMix.audioMixer.SetFloat("EffectsVolume", GameMath.VolumeToDB(value));

            RaiseSettingsChanged();
        }

        private void OnMusicVolumeChanged(float value)
        {
            m_Settings.MusicVolume = value;
            m_MusicMix.audioMixer.SetFloat("MusicVolume", GameMath.VolumeToDB(value));

            RaiseSettingsChanged();
        }

        private void OnMasterVolumeChanged(float value)
        {
            m_Settings.MasterVolume = value;
            m_MasterMix.audioMixer.SetFloat("MasterVolume", GameMath.VolumeToDB(value));

            RaiseSettingsChanged();
        }

        private void OnChangeFOV(float value)
        {
            m_Settings.FOV = value;

            RaiseSettingsChanged();
        }

        private void OnToggleColorBlindMode(bool value)
        {
            m_Settings.ColorBlindMode = value;

            RaiseSettingsChanged();
        }

        private void OnToggleVsync(bool value)
        {
            m_Settings.EnableVSync = value;
            // 1 syncs rendering to every vertical blank, and 0 turns vsync off.
            QualitySettings.vSyncCount = (value) ? 1 : 0;

            RaiseSettingsChanged();
        }

        private void OnToggleBloom(bool value)
        {
            m_Settings.EnableBloom = value;

            Bloom bloom;
            // If the profile has no Bloom override, only the stored flag changes and rendering is
            // unaffected.
            if (m_Effects.TryGetSettings(out bloom))
            {
                bloom.active = value;
            }

            RaiseSettingsChanged();
        }

        private void OnToggleCameraSmooth(bool value)
        {
            m_Settings.EnableCameraSmooth = value;

            RaiseSettingsChanged();
        }

        private void OnToggleInvertCamera(bool value)
        {
            m_Settings.InvertCamera = value;

            RaiseSettingsChanged();
        }

        private void OnToggleControllerVibration(bool value)
        {
            m_Settings.EnableVibrations = value;

            RaiseSettingsChanged();
        }

        private void OnMouseSensitivityChanged(float value)
        {
            m_Settings.MouseSensitivity = value;

            RaiseSettingsChanged();
        }

        /// <summary>
        /// Fullscreen is only stored here. It takes effect together with the resolution when Apply
        /// Resolution is clicked.
        /// </summary>
        private void OnFullscreenChanged(bool value)
        {
            m_ShouldFullscreen = value;
        }

        /// <summary>
        /// The value is a dropdown index into m_ValidResolutions. Like fullscreen, it is staged
        /// until applied.
        /// </summary>
        private void OnResolutionChanged(int value)
        {
            m_TargetResolution = m_ValidResolutions[value];
        }

        private void OnClickApplyResolution()
        {
            // Applies the staged resolution and fullscreen choice together. These two aren't
            // written to the settings file.
            Screen.SetResolution(m_TargetResolution.width, m_TargetResolution.height, m_ShouldFullscreen);
        }
        #endregion

        /// <summary>
        /// Only sets a flag. The event is raised from LateUpdate, so many changes in one frame give
        /// a single notification.
        /// </summary>
        private void RaiseSettingsChanged()
        {
            settingsChanged = true;
        }

        #region Create Methods
        private void CreateHeader(string text)
        {
            // The clone goes under the template's parent and so appears after every control
            // created so far.
            SettingsHeader header = Instantiate(m_HeaderPrefab, m_HeaderPrefab.transform.parent);
            header.Init(text);
        }

        private Toggle CreateToggle(string label, bool defaultValue, Action<bool> onValueChanged)
        {
            SettingsToggle toggle = Instantiate(m_TogglePrefab, m_TogglePrefab.transform.parent);
            // Passes the callback to SettingsToggle.Init, which wires it to the toggle. The
            // returned Toggle is used for navigation.
            toggle.Init(label, defaultValue, onValueChanged);

            return toggle.Toggle;
        }

        /// <summary>
        /// Turns each option string into OptionData in the same order, which keeps dropdown indices
        /// aligned with the caller's list.
        /// </summary>
        private TMP_Dropdown CreateDropdown(string label, int defaultValue, Action<int> onValueChanged, params string[] options)
        {
            SettingsDropdown dropdown = Instantiate(m_DropdownPrefab, m_DropdownPrefab.transform.parent);

            List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < options.Length; i++)
            {
                optionData.Add(new TMP_Dropdown.OptionData(options[i]));
            }

            dropdown.Init(label, optionData, defaultValue, onValueChanged);

            return dropdown.Dropdown;
        }

        private Slider CreateSlider(string label, float minValue, float maxValue, float defaultValue, bool wholeNumbers, Action<float> onValueChanged)
        {
            SettingsSlider slider = Instantiate(m_SliderPrefab, m_SliderPrefab.transform.parent);
            // Note the argument order differs from the parameters here: wholeNumbers is passed
            // before defaultValue.
            slider.Init(label, minValue, maxValue, wholeNumbers, defaultValue, onValueChanged);

            return slider.Slider;
        }

        private Button CreateButton(string label, UnityAction onClick)
        {
            Button button = Instantiate(m_ButtonPrefab, m_ButtonPrefab.transform.parent);
            // The label is written into the first TextMeshProUGUI under the button. The clone is
            // then enabled, since it was copied from a disabled template.
            button.GetComponentInChildren<TextMeshProUGUI>().text = label;
            button.onClick.AddListener(onClick);
            button.gameObject.SetActive(true);

            return button;
        }

        /// <summary>
        /// Adds an empty RectTransform, 30 units tall by default, under the header template's
        /// parent to separate the menu sections.
        /// </summary>
        private void CreateSpace(float size = 30.0f)
        {
            GameObject space = new GameObject("Space");
            space.transform.SetParent(m_HeaderPrefab.transform.parent);
            RectTransform rect = space.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(0.0f, size);
        }
        #endregion

        private void OnStartRemapping()
        {
            m_CanGoBack = false;
        }

        /// <summary>
        /// Re-enables the back button 0.1 seconds later. This stops the press that ends a remap
        /// from also closing the menu.
        /// </summary>
        private void OnFinishRemapping()
        {
            m_CanGoBack = true;
            m_CanGoBackTime = Time.time + 0.1f;
        }

        /// <summary>
        /// Serialized to and from settings.json with Newtonsoft.Json through its public properties.
        /// All the menu's callbacks share this one object.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public bool EnableVSync { get; set; }
            public bool EnableBloom { get; set; }
            public bool EnableCameraSmooth { get; set; }
            public bool InvertCamera { get; set; }
            public bool EnableVibrations { get; set; }
            public bool ColorBlindMode { get; set; }
            public bool UnlockCursor { get; set; }
            public float MouseSensitivity { get; set; }
            public float FOV { get; set; }
            public float MasterVolume { get; set; }
            public float MusicVolume { get; set; }
            public float EffectsVolume { get; set; }
            public float ControllerSensitivity { get; set; } = 10.0f;
        }
    }
}
