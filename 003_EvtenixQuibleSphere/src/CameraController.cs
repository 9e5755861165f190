/*
 * Drives a camera rig that eases toward a target's position and turns only around the vertical
 * axis from player input, using a child camera for field of view and the death shake.
 * UpdateManager calls GameUpdate, FixedGameUpdate and LateGameUpdate every tick. GameUpdate reads
 * input into cameraInput and rotateInput, and only the callback that matches m_UpdateIn runs
 * DoCameraFollow, which applies the yaw and moves the rig. Static events from GameController,
 * PlayerStats, TeleportBlock and SettingsManager turn input reading on and off, start the shake,
 * snap the position and refresh settings. LerpToRotation and SetRotation also reset the
 * accumulated input, so the next follow step keeps the new yaw instead of snapping back.
 */
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.Helpers;
using DG.Tweening;
using UnityEngine;
using Extensions = Evtenix.QuibleSphere.Helpers.Extensions;
using UpdateManager = Evtenix.HertzLib.UpdateManager;

namespace Evtenix.QuibleSphere
{
    internal class CameraController : MonoBehaviour, IUpdate, IFixedUpdate, ILateUpdate
    {
        [SerializeField]
        private bool m_IsMainMenu = false;
        [SerializeField]
        private float m_FollowSpeed = 10f;
        [SerializeField]
        private Transform m_Target = null;
        [SerializeField]
        private float m_MouseSensitivity = 5f;
        [SerializeField]
        private float m_RotateSmooth = 0.05f;
        [SerializeField]
        private float m_Strength = 1f;
        [SerializeField]
        private int m_Vibrato = 50;

        public Transform Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }

        [SerializeField]
        private Camera m_ChildCamera = null;
        [SerializeField]
        private UpdateMethod m_UpdateIn = UpdateMethod.Update;

        /// <summary>
        /// rotateInput.x is the yaw in degrees that DoCameraFollow writes; cameraInput is the raw
        /// accumulated yaw that it follows.
        /// </summary>
        private Vector2 rotateInput = Vector2.zero;
        private float cameraInput;

        private float controllerSensitivity;

        private Vector3 targetPosition = Vector3.zero;
        private Vector3 lastTargetPosition = Vector3.zero;
        /// <summary>
        /// When false, DoCameraFollow moves toward lastTargetPosition instead of the live target.
        /// </summary>
        private bool followTarget = true;
        /// <summary>
        /// While this tween plays, GetInput and DoCameraFollow leave the yaw alone so they don't
        /// overwrite the tween each frame.
        /// </summary>
        private Tween rotateTween;

        /// <summary>
        /// Gates GetInput. It starts true only when the scene has no GameController; otherwise it
        /// stays off until OnPlayerStarted.
        /// </summary>
        private bool enableCamera;

        private bool smoothCamera;
        private bool invertCamera;

        private static CameraController instance;

        /// <summary>
        /// If no instance was stored, the first call searches the scene and caches the result.
        /// </summary>
        public static CameraController Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<CameraController>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;

            smoothCamera = SettingsManager.CurrentSettings.EnableCameraSmooth;
            invertCamera = SettingsManager.CurrentSettings.InvertCamera;
            m_MouseSensitivity = SettingsManager.CurrentSettings.MouseSensitivity;
            controllerSensitivity = SettingsManager.CurrentSettings.ControllerSensitivity;
            m_ChildCamera.fieldOfView = SettingsManager.CurrentSettings.FOV;

            if (FindObjectOfType<GameController>() == null)
            {
                enableCamera = true;
            }
        }

        private void OnEnable()
        {
            GameController.OnLevelStarted += OnLevelStarted;
            GameController.OnLevelFinished += OnLevelFinished;
            GameController.OnPlayerStarted += OnPlayerStarted;
            PlayerStats.OnPlayerDie += OnPlayerDie;
            TeleportBlock.OnPlayerTeleport += OnPlayerTeleport;
            SettingsManager.OnSettingsChanged += OnSettingsChanged;

            UpdateManager.AddUpdate(this);
            UpdateManager.AddFixedUpdate(this);
            UpdateManager.AddLateUpdate(this);
        }

        private void OnDisable()
        {
            GameController.OnLevelStarted -= OnLevelStarted;
            GameController.OnLevelFinished -= OnLevelFinished;
            GameController.OnPlayerStarted -= OnPlayerStarted;
            PlayerStats.OnPlayerDie -= OnPlayerDie;
            TeleportBlock.OnPlayerTeleport -= OnPlayerTeleport;
            SettingsManager.OnSettingsChanged -= OnSettingsChanged;

            UpdateManager.RemoveUpdate(this);
            UpdateManager.RemoveFixedUpdate(this);
            UpdateManager.RemoveLateUpdate(this);
        }

        private void OnPlayerTeleport()
        {
            if (m_Target)
            {
                float lerpY = m_Target.position.y;

                // Snaps straight to the target with the same 4..100 height clamp as DoLerp,
                // skipping the lerp, so the camera doesn't sweep across the teleport.
                transform.position = new Vector3(m_Target.position.x, Mathf.Clamp(lerpY, 4f, 100f), m_Target.position.z);
            }
        }

        private void OnLevelStarted(int levelIndex)
        {
            enableCamera = false;
        }

        private void OnLevelFinished(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths)
        {
            enableCamera = false;
        }

        private void OnPlayerStarted(int levelIndex)
        {
            enableCamera = true;
        }

        private void OnPlayerDie(Vector3 position)
        {
            // The shake goes on the child camera because DoLerp rewrites the rig's own position on
            // every follow step.
            m_ChildCamera.transform.DOShakePosition(0.5f, m_Strength, m_Vibrato);
        }

        public void GameUpdate()
        {
            // Main menu mode skips both input and following.
            if (m_IsMainMenu) { return; }
            GetInput();

            // Input is read every frame, but following runs only in the one callback chosen by
            // m_UpdateIn.
            if (m_UpdateIn == UpdateMethod.Update)
            {
                DoCameraFollow();
            }
        }

        public void LateGameUpdate()
        {
            if (m_IsMainMenu) { return; }
            if (m_UpdateIn == UpdateMethod.LateUpdate)
            {
                DoCameraFollow();
            }
        }

        public void FixedGameUpdate()
        {
            if (m_IsMainMenu) { return; }
            if (m_UpdateIn == UpdateMethod.FixedUpdate)
            {
                DoCameraFollow();
            }
        }

        private void DoCameraFollow()
        {
            // A NaN yaw is never written to the transform; pitch and roll are always forced to 0.
            if (rotateInput.IsNaN() == false)
            {
                if (rotateTween == null || !rotateTween.IsPlaying())
                {
                    transform.eulerAngles = new Vector3(0, rotateInput.x, 0);
                }
            }

            if (followTarget && m_Target)
            {
                DoLerp(m_Target.position);
            }
            else
            {
                DoLerp(lastTargetPosition);
            }
        }

        private void DoLerp(Vector3 position)
        {
            float lerpY = position.y;

            // Height is clamped to 4..100, and t = m_FollowSpeed * deltaTime, e.g. 10 * 0.0167 ≈
            // 0.17, so each frame closes about 17% of the remaining gap. Lerp clamps t at 1, so a
            // long frame snaps. In FixedUpdate mode Time.deltaTime reports the fixed step.
            targetPosition = new Vector3(position.x, Mathf.Clamp(lerpY, 4f, 100f), position.z);

            transform.position = Vector3.Lerp(transform.position, targetPosition, m_FollowSpeed * Time.deltaTime);
        }

        public void SetFollowTarget(bool toggle)
        {
            // Stores the current position so the camera keeps easing toward where the target was
            // when following stopped.
            if (!toggle && m_Target)
            {
                lastTargetPosition = m_Target.position;
            }

            followTarget = toggle;
        }

        public void SetTargetPosition(Vector3 position)
        {
            lastTargetPosition = position;
        }

        private void GetInput()
        {
            if (enableCamera && !PauseManager.IsPaused)
            {
                if (rotateTween == null || !rotateTween.IsPlaying())
                {
                    // Adds degrees of yaw: the raw axis is scaled by mouse sensitivity / 40 or
                    // controller sensitivity / 10, and negated when invertCamera is set. A mouse
                    // sensitivity of 5 gives 0.125 degrees per axis unit.
                    cameraInput += (invertCamera ? -GameInputManager.GetAxisRaw("Rotate Camera") : GameInputManager.GetAxisRaw("Rotate Camera")) * (GameInputManager.IsAxisMouse("Rotate Camera") ? m_MouseSensitivity / 40 : controllerSensitivity / 10);
                    if (smoothCamera)
                    {
                        // Frame-rate independent factor that closes 99% of the gap in
                        // m_RotateSmooth seconds. With 0.05 s and a delta of 0.0167, exp(-4.605 /
                        // 0.05 * 0.0167) ≈ 0.215, so t ≈ 0.785.
                        float targetStabilised = 1 - Mathf.Exp(Mathf.Log(0.01f) / m_RotateSmooth * Time.deltaTime);
                        rotateInput.x = Mathf.Lerp(rotateInput.x, cameraInput, targetStabilised);
                    }
                    else
                    {
                        rotateInput.x = cameraInput;
                    }
                }
            }
        }

        private void OnSettingsChanged(SettingsManager.Settings settings)
        {
            smoothCamera = settings.EnableCameraSmooth;
            invertCamera = settings.InvertCamera;
            m_MouseSensitivity = settings.MouseSensitivity;
            controllerSensitivity = settings.ControllerSensitivity;
            m_ChildCamera.fieldOfView = settings.FOV;
        }

        public void LerpToRotation(float rotation)
        {
            // Kill(false) stops a running tween without jumping it to its end value.
            rotateTween?.Kill(false);

            Vector3 rot = transform.eulerAngles;
            rot.y = rotation;
            // Both input values are set to the target, so after the 0.2 s tween ends the follow
            // code keeps this yaw.
            cameraInput = rotation;
            rotateInput.x = rotation;
            rotateTween = transform.DORotate(rot, 0.2f);
        }

        public void SetRotation(float rotation)
        {
            // Same reset as LerpToRotation, but the yaw is applied at once with no tween.
            Vector3 rot = transform.eulerAngles;
            rot.y = rotation;
            cameraInput = rotation;
            rotateInput.x = rotation;

            transform.eulerAngles = rot;
        }

        public enum UpdateMethod
        {
            Update,
            FixedUpdate,
            LateUpdate
        }
    }
}
