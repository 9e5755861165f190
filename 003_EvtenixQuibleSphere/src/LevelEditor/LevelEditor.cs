/*
 * Drives the level editor scene. It loads the game UI scene additively if that scene is not
 * already present, and it switches between edit modes that live as sibling components. It also
 * toggles between editing and test-playing the level. While editing, the update and late update
 * are forwarded only to the selected mode. Starting play disables that mode, hands a LevelData
 * built from the properties window to the GameController and hides the editor camera, and stopping
 * reverses those steps. Static flags record unsaved changes and the result of the last test run,
 * and any edit clears that result.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Evtenix.GoldPlayer;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.ScriptableObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class LevelEditor : MonoBehaviour, IUpdate, ILateUpdate, IGizmos
    {
        /// <summary>
        /// Button name polled in LateGameUpdate; pressing it during a test run returns to editing.
        /// </summary>
        public const string STOP_PLAYING_INPUT = "LE Stop Playing";

        [SerializeField] private SceneObject m_GameUIScene;

        [SerializeField] private LevelEditorHandles m_Handle1;
        [SerializeField] private LevelEditorHandles m_Handle2;
        
        /// <summary>
        /// Snap step sizes with inspector defaults, readable and replaceable through SnapSettings.
        /// </summary>
        [SerializeField] private LevelEditorSnapSettings m_SnapSettings = new LevelEditorSnapSettings();
        
        [SerializeField] private Color m_XAxisColor = Color.red;
        [SerializeField] private Color m_YAxisColor = Color.green;
        [SerializeField] private Color m_ZAxisColor = Color.blue;

        /// <summary>
        /// Active mode, or null after SetMode(-1) or when no modes exist; it receives OnUpdate and
        /// OnLateUpdate only while no test run is in progress.
        /// </summary>
        private LevelEditorMode m_SelectedMode;
        private LevelEditorMode[] m_Modes;

        private static LevelEditor instance;

        public LevelEditorHandles Handle1 => m_Handle1;
        public LevelEditorHandles Handle2 => m_Handle2;

        public LevelEditorSnapSettings SnapSettings { get => m_SnapSettings; set => m_SnapSettings = value; }
        public bool PlayingLevel { get; private set; }
        public bool ValidatingLevel { get; set; }

        /// <summary>
        /// These flags are static so they can be read without an instance; Start, OnDisable and
        /// OnNewLevel reset all four to false.
        /// </summary>
        public static bool IsLevelDirty { get; private set; }
        public static bool LevelCanComplete { get; private set; }
        public static bool LevelGotAllPoints { get; private set; }
        public static bool LevelFinishedOnTime { get; private set; }

        public static LevelEditor Instance
        {
            get
            {
                // The result is cached after the first search; Unity's bool check treats a
                // destroyed instance as missing, so another search runs in that case.
                if (!instance) instance = FindObjectOfType<LevelEditor>();
                return instance;
            }
        }

        private void Awake()
        {
            // Loads the UI scene only if no scene of that name is currently loaded, so a second
            // copy is not added.
            if (!SceneManager.GetSceneByName(m_GameUIScene).IsValid())
            {
                SceneManager.LoadScene(m_GameUIScene, LoadSceneMode.Additive);
            }

            UIManager.IsLevelEditor = true;
            PauseManager.IsLevelEditor = true;

            GameInputManager.SetAxis(null);
            GameInputManager.SetButtons(null);

            m_Handle1.gameObject.SetActive(false);
            m_Handle2.gameObject.SetActive(false);
        }

        private void Start()
        {
            IsLevelDirty = false;
            LevelCanComplete = false;
            LevelGotAllPoints = false;
            LevelFinishedOnTime = false;

            LevelEditorUI.Instance.Init();

            // Every LevelEditorMode component on this GameObject becomes a mode, in the order
            // GetComponents returns them, and SetMode indices refer to this array.
            m_Modes = GetComponents<LevelEditorMode>();

            for (int i = 0; i < m_Modes.Length; i++)
            {
                // Each mode is initialised with the level's object list and disabled, so only the
                // one chosen by SetMode(0) ends up enabled.
                m_Modes[i].Init(LevelManager.Instance.ObjectList);
                m_Modes[i].Disable();
            }

            // With no mode components, index 0 is clamped to -1 and the selected mode stays null.
            SetMode(0);
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
            UpdateManager.AddLateUpdate(this);

            LevelEditorGL.Add(this);

            LevelManager.OnNewLevel += OnNewLevel;
            LevelManager.OnLevelLoaded += OnLevelLoaded;
            LevelManager.OnLevelSaved += OnLevelSaved;
            LevelManager.OnObjectCreated += OnObjectCreated;
            LevelManager.OnObjectDeleted += OnObjectDeleted;

            GameController.OnLevelFinished += OnLevelFinished;
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
            UpdateManager.RemoveLateUpdate(this);

            LevelEditorGL.Remove(this);

            LevelManager.OnNewLevel -= OnNewLevel;
            LevelManager.OnLevelLoaded -= OnLevelLoaded;
            LevelManager.OnLevelSaved -= OnLevelSaved;
            LevelManager.OnObjectCreated -= OnObjectCreated;
            LevelManager.OnObjectDeleted -= OnObjectDeleted;

            GameController.OnLevelFinished -= OnLevelFinished;

            IsLevelDirty = false;
            LevelCanComplete = false;
            LevelGotAllPoints = false;
            LevelFinishedOnTime = false;
        }
        
        public void GameUpdate()
        {
            if (m_SelectedMode != null && !PlayingLevel) m_SelectedMode.OnUpdate();
        }

        public void LateGameUpdate()
        {
            // The stop check runs before the mode's late update, so after stopping, the re-enabled
            // mode already gets OnLateUpdate in this same frame.
            if (GameInputManager.GetButtonDown(STOP_PLAYING_INPUT) && PlayingLevel)
            {
                StopPlayLevel();
            }

            if (m_SelectedMode != null && !PlayingLevel) m_SelectedMode.OnLateUpdate();
        }

        /// <summary>
        /// Too-large indices are clamped to the last mode, so with 3 modes SetMode(7) selects index
        /// 2. An index of -1 deselects. Choosing the mode that is already active returns early
        /// without disabling and re-enabling it.
        /// </summary>
        public void SetMode(int index)
        {
            if (index > m_Modes.Length - 1) index = m_Modes.Length - 1;

            if (index != -1 && m_SelectedMode != null && m_SelectedMode == m_Modes[index])
            {
                return;
            }

            if (m_SelectedMode != null) m_SelectedMode.Disable();

            if (index >= 0)
            {
                m_SelectedMode = m_Modes[index];
                m_SelectedMode.Enable();
            }
            else
            {
                m_SelectedMode = null;
            }
        }

        /// <summary>
        /// Ignored while a run is already in progress. The level data is built from the current
        /// time, gravity and start-jump values in the properties window. ValidatingLevel is kept
        /// until StopPlayLevel hands it to the UI.
        /// </summary>
        public void StartPlayLevel(bool validateLevel)
        {
            if (PlayingLevel) return;

            ValidatingLevel = validateLevel;

            GameController.Instance.InternalOnLevelCreated(new LevelData("", LevelEditorUI.Instance.PropertiesWindow.LevelTime, LevelEditorUI.Instance.PropertiesWindow.Gravity, LevelEditorUI.Instance.PropertiesWindow.StartJumps));
            GameController.Instance.StartLevel();
            LevelEditorCamera.Instance.gameObject.SetActive(false);

            // Switches the ground grid to its play look; StopPlayLevel sets it back to the editor
            // look.
            GroundGrid.Instance.CurrentGrid = GroundGrid.GridType.Normal;

            // The mode is disabled before PlayingLevel is set, and GameUpdate and LateGameUpdate
            // skip the mode while the flag is true.
            if (m_SelectedMode != null) m_SelectedMode.Disable();

            PlayingLevel = true;
        }

        public void StopPlayLevel()
        {
            if (!PlayingLevel) return;
            // Reverses StartPlayLevel: the mode is re-enabled, the editor camera and grid are
            // restored, and the game level is stopped.
            if (m_SelectedMode != null) m_SelectedMode.Enable();

            LevelEditorCamera.Instance.gameObject.SetActive(true);

            GroundGrid.Instance.CurrentGrid = GroundGrid.GridType.LevelEditor;

            GameController.Instance.StopLevel();

            PlayingLevel = false;
            LevelEditorUI.Instance.StopPlayLevel(ValidatingLevel);

            // DOTween.KillAll stops every running tween, so animations started during the run do
            // not carry on in the editor.
            DOTween.KillAll();
        }

        public void DrawLevelEditorGizmos()
        {
            // Draws the world axes centred one unit above the origin, six units long, in the
            // configured colours; LevelEditorGL calls this after its camera renders.
            LevelEditorGizmos.DrawCenterAxis(new Vector3(0f, 1f, 0f), 6f, m_XAxisColor, m_YAxisColor, m_ZAxisColor);
        }

        /// <summary>
        /// A new level starts clean: nothing unsaved and no test result.
        /// </summary>
        private void OnNewLevel(LevelData data)
        {
            IsLevelDirty = false;
            LevelCanComplete = false;
            LevelGotAllPoints = false;
            LevelFinishedOnTime = false;
        }
        /// <summary>
        /// Saving clears only the dirty flag and keeps the test result; loading, creating or
        /// deleting objects all count as changes.
        /// </summary>
        private void OnLevelSaved(LevelData data) => IsLevelDirty = false;
        private void OnLevelLoaded(LevelData data) => MarkAsDirty();
        private void OnObjectDeleted(LevelEditorObject obj) => MarkAsDirty();
        private void OnObjectCreated(LevelEditorObject obj) => MarkAsDirty();

        /// <summary>
        /// Any change invalidates earlier test results, so LevelCanComplete stays false until
        /// another run finishes.
        /// </summary>
        public static void MarkAsDirty()
        {
            IsLevelDirty = true;
            LevelCanComplete = false;
            LevelGotAllPoints = false;
            LevelFinishedOnTime = false;
        }

        /// <summary>
        /// Records a finished test run; levelIndex and noDeaths are not stored.
        /// </summary>
        private void OnLevelFinished(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths)
        {
            LevelCanComplete = true;
            LevelGotAllPoints = gotAllPoints;
            LevelFinishedOnTime = finishedOnTime;
        }

        /// <summary>
        /// Snap settings with a master switch and per-axis steps for move, rotate and scale. By
        /// default, moves snap to 1 unit, rotations to 15 degrees and scale to 0.1. Only the move
        /// settings have setters; the rest come from the inspector.
        /// </summary>
        [Serializable]
        public class LevelEditorSnapSettings
        {
            [SerializeField] private bool m_EnableSnapping = true;

            [SerializeField] private bool m_EnableMoveSnap = true;
            [SerializeField] private float m_MoveSnapX = 1f;
            [SerializeField] private float m_MoveSnapY = 1f;
            [SerializeField] private float m_MoveSnapZ = 1f;

            [SerializeField] private bool m_EnableRotateSnap = true;
            [SerializeField] private float m_UnifiedRotateSnap = 15f;
            [SerializeField] private float m_RotateSnapX = 15f;
            [SerializeField] private float m_RotateSnapY = 15f;
            [SerializeField] private float m_RotateSnapZ = 15f;

            [SerializeField] private bool m_EnableScaleSnap = true;
            [SerializeField] private float m_ScaleSnapX = 0.1f;
            [SerializeField] private float m_ScaleSnapY = 0.1f;
            [SerializeField] private float m_ScaleSnapZ = 0.1f;

            public bool EnableSnapping => m_EnableSnapping;

            public bool EnableMoveSnap { get => m_EnableMoveSnap; set => m_EnableMoveSnap = value; }
            public float MoveSnapX { get => m_MoveSnapX; set => m_MoveSnapX = value; }
            public float MoveSnapY { get => m_MoveSnapY; set => m_MoveSnapY = value; }
            public float MoveSnapZ { get => m_MoveSnapZ; set => m_MoveSnapZ = value; }

            public bool EnableRotateSnap => m_EnableRotateSnap;
            public float UnifiedRotateSnap => m_UnifiedRotateSnap;
            public float RotateSnapX => m_RotateSnapX;
            public float RotateSnapY => m_RotateSnapY;
            public float RotateSnapZ => m_RotateSnapZ;

            public bool EnableScaleSnap => m_EnableScaleSnap;
            public float ScaleSnapX => m_ScaleSnapX;
            public float ScaleSnapY => m_ScaleSnapY;
            public float ScaleSnapZ => m_ScaleSnapZ;
        }
    }
}
