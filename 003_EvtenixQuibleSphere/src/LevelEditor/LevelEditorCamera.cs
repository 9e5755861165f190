/*
 * Free-fly editor camera updated in late update. Right mouse, or a controller, turns the view and
 * flies with the move axes. Alt with left mouse orbits around a pivot, and the scroll wheel or Alt
 * with right mouse moves toward or away from it. Yaw and pitch are kept as two accumulated angles
 * and rebuilt into the rotation each frame, with pitch clamped between the min and max clamp.
 * Focus starts a timed move to a new pivot that the late update advances each frame. A press that
 * begins over the UI blocks look and orbit until a mouse button is released.
 */
using Evtenix.HertzLib;
using UnityEngine;
using UnityEngine.EventSystems;
using U_Input = UnityEngine.Input;

namespace Evtenix.QuibleSphere.LevelEditor
{
    [RequireComponent(typeof(Camera))]
    [DisallowMultipleComponent]
    internal class LevelEditorCamera : MonoBehaviour, ILateUpdate
    {
        private const string INPUT_MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";
        private const string INPUT_MOUSE_X = "Mouse X";
        private const string INPUT_MOUSE_Y = "Mouse Y";

        [SerializeField] private float m_MoveSpeed = 15;
        [SerializeField] private float m_FastMoveSpeed = 10f;
        [SerializeField] private float m_LookSpeed = 5;
        [SerializeField] private float m_OrbitSpeed = 7f;
        /// <summary>
        /// Multiplier in the dolly formula in LateGameUpdate; larger values move further per wheel
        /// step.
        /// </summary>
        [SerializeField] private float m_ScrollModifier = 100f;
        /// <summary>
        /// Duration in seconds of a Focus move: the lerp factor is elapsed time divided by this
        /// value.
        /// </summary>
        [SerializeField] private float m_ZoomSpeed = .1f;

        [SerializeField] private float m_MinClamp = -90f;
        [SerializeField] private float m_MaxClamp = 90f;

        public enum ViewTool
        {
            None,
            Orbit,
            Pan,
            Dolly,
            Look,
        }

        public ViewTool CameraState { get; private set; }

        /// <summary>
        /// Set while a look or orbit drag runs and cleared on mouse-button release, so IsUsingMouse
        /// stays true for the whole drag.
        /// </summary>
        private bool m_EatMouse;
        private bool m_Zooming;
        /// <summary>
        /// False when the current press began over a UI element; look and orbit are skipped until a
        /// button is released.
        /// </summary>
        private bool m_CurrentActionValid = true;

        private float m_ZoomProgress;
        /// <summary>
        /// Yaw and pitch in degrees. Pitch is applied around Vector3.left, which is why Start
        /// negates the x euler angle.
        /// </summary>
        private float m_RotationX;
        private float m_RotationY;
        /// <summary>
        /// Distance from the camera to Pivot; the dolly keeps it between MIN_CAM_DISTANCE and
        /// MAX_CAM_DISTANCE.
        /// </summary>
        private float m_DistanceToCamera = 10f;

        private const float MIN_CAM_DISTANCE = 1.0f;
        private const float MAX_CAM_DISTANCE = 100.0f;

        /// <summary>
        /// Point the camera orbits and dollies around; moved by look mode and by Focus.
        /// </summary>
        public Vector3 Pivot { get; private set; } = Vector3.zero;
        private Vector3 m_PrevMousePosition = Vector3.zero;
        private Vector3 m_PreviousPosition = Vector3.zero;
        private Vector3 m_TargetPosition = Vector3.zero;

        public Camera Camera
        {
            get
            {
                if (!m_Cam) m_Cam = GetComponent<Camera>();
                return m_Cam;
            }
        }

        private EventSystem CurrentEventSystem
        {
            get
            {
                if (!m_CurrentEventSystem) m_CurrentEventSystem = EventSystem.current;
                return m_CurrentEventSystem;
            }
        }

        private Vector3 CameraTarget => transform.position + transform.forward * m_DistanceToCamera;

        private Camera m_Cam;
        private static LevelEditorCamera instance;
        private EventSystem m_CurrentEventSystem;

        public static LevelEditorCamera Instance
        {
            get
            {
                if (!instance) instance = FindObjectOfType<LevelEditorCamera>();
                return instance;
            }
        }

        protected virtual void Start()
        {
            // Places the camera at distance 10 behind the origin along its current rotation. It
            // then reads back the angles and the distance, so later input continues from the
            // orientation set in the scene.
            transform.position = CalculateCameraPosition(Pivot);
            m_RotationX = transform.eulerAngles.y;
            m_RotationY = -transform.eulerAngles.x;

            m_DistanceToCamera = Vector3.Distance(Pivot, Camera.transform.position);
        }

        private void OnEnable()
        {
            UpdateManager.AddLateUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveLateUpdate(this);
        }

        /// <summary>
        /// Holding Alt alone already counts as using the mouse, as does a running look or orbit
        /// drag.
        /// </summary>
        public virtual bool IsUsingMouse()
        {
            return CameraState != ViewTool.None || m_EatMouse || GameInputManager.GetButton("Alt Modifier");
        }

        public virtual bool IsUsingKey()
        {
            return GameInputManager.GetButton("Alt Modifier");
        }

        private bool IsMouseOutsideGUI()
        {
            return CurrentEventSystem == null || !CurrentEventSystem.IsPointerOverGameObject();
        }


        public virtual void LateGameUpdate()
        {
            // Releasing any of the three buttons makes the next action valid again; a press is
            // valid only if it starts outside the UI. Because these are else-if branches, a frame
            // with both a release and a press keeps the release result.
            if (UnityEngine.Input.GetMouseButtonUp(0) || UnityEngine.Input.GetMouseButtonUp(1) || UnityEngine.Input.GetMouseButtonUp(2))
            {
                m_CurrentActionValid = true;
                m_EatMouse = false;
            }
            // We don't allow any orbit type actions if the current action is not valid.
            else if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1) || UnityEngine.Input.GetMouseButtonDown(2))
            {
                m_CurrentActionValid = IsMouseOutsideGUI();
            }
            else if (transform.hasChanged)
            {
                transform.hasChanged = false;
            }

            // Reset every frame, so CameraState describes only this frame's action.
            CameraState = ViewTool.None;

            if (m_Zooming)
            {
                // Each frame lerps afresh from the stored start position. With m_ZoomSpeed 0.1,
                // the full path is covered after 0.1 s, because Lerp clamps its factor at 1.
                transform.position = Vector3.Lerp(m_PreviousPosition, m_TargetPosition, (m_ZoomProgress += Time.deltaTime) / m_ZoomSpeed);

                if (Vector3.Distance(transform.position, m_TargetPosition) < 0.1f)
                {
                    m_Zooming = false;
                }
            }

            // Dolly runs before the validity check, so it works even while a drag is blocked, but
            // only when the pointer is outside the UI.
            if (GameInputManager.GetAxis(INPUT_MOUSE_SCROLLWHEEL) != 0 || (UnityEngine.Input.GetMouseButton(1) && GameInputManager.GetButton("Alt Modifier")))
            {
                if (IsMouseOutsideGUI())
                {
                    float mouseDelta = GameInputManager.GetAxis(INPUT_MOUSE_SCROLLWHEEL);
                    mouseDelta = Mathf.Clamp(mouseDelta, -1, 1);
                    // One wheel step of 1 becomes 0.1. At distance 50 with modifier 100, the
                    // distance shrinks by 0.1 × 0.5 × 100 = 5, so zooming is faster when the
                    // camera is far away.
                    mouseDelta *= 0.1f;

                    // No wheel input means this is the Alt with right mouse case, so screen
                    // movement since the last frame supplies the delta.
                    if (Mathf.Approximately(mouseDelta, 0f))
                    {
                        CameraState = ViewTool.Dolly;
                        mouseDelta = CalcSignedMouseDelta(UnityEngine.Input.mousePosition, m_PrevMousePosition);
                    }

                    m_DistanceToCamera -= mouseDelta * (m_DistanceToCamera / MAX_CAM_DISTANCE) * m_ScrollModifier;
                    m_DistanceToCamera = Mathf.Clamp(m_DistanceToCamera, MIN_CAM_DISTANCE, MAX_CAM_DISTANCE);

                    // Rebuilds the position from the pivot along the current rotation, as
                    // CalculateCameraPosition does.
                    transform.position = transform.localRotation * (Vector3.forward * -m_DistanceToCamera) + Pivot;
                }
            }

            if (!m_CurrentActionValid)
            {
                Rect rect = new Rect(0, 0, Screen.width, Screen.height);

                // While blocked, the stored position keeps following the cursor while it is on
                // screen, so the first valid frame measures movement from a recent point.
                if (rect.Contains(UnityEngine.Input.mousePosition)) m_PrevMousePosition = UnityEngine.Input.mousePosition;

                return;
            }

            // With a controller, this look branch runs every frame whether or not a button is
            // held.
            if ((GameInputManager.CurrentDevice == InputDevice.Mouse &&
                U_Input.GetMouseButton(1) && !GameInputManager.GetButton("Alt Modifier")) ||
                GameInputManager.CurrentDevice == InputDevice.Controller)
            {
                CameraState = ViewTool.Look;

                m_EatMouse = true;

                // Controller stick input is scaled five times more than mouse movement.
                float speedModifier = GameInputManager.CurrentDevice == InputDevice.Controller ? 5 : 1;

                m_RotationX += GameInputManager.GetAxis(INPUT_MOUSE_X) * m_LookSpeed * speedModifier;
                m_RotationY += GameInputManager.GetAxis(INPUT_MOUSE_Y) * m_LookSpeed * speedModifier;
                m_RotationY = Mathf.Clamp(m_RotationY, m_MinClamp, m_MaxClamp);

                transform.localRotation = Quaternion.AngleAxis(m_RotationX, Vector3.up);
                transform.localRotation *= Quaternion.AngleAxis(m_RotationY, Vector3.left);

                // Left Shift picks the fast speed; both speeds are scaled by frame time, so
                // movement is in units per second.
                float speed = (UnityEngine.Input.GetKey(KeyCode.LeftShift) ? m_FastMoveSpeed : m_MoveSpeed) * Time.deltaTime;
                transform.position += transform.forward * speed * GameInputManager.GetAxisRaw("Move Vertical");
                transform.position += transform.right * speed * GameInputManager.GetAxisRaw("Move Horizontal");

                if (GameInputManager.GetButton("Camera Ascend"))
                {
                    transform.position += transform.up * speed;
                }

                if (GameInputManager.GetButton("Camera Descend"))
                {
                    transform.position -= transform.up * speed;
                }

                // Keeps the pivot at the current distance in front of the camera, so a later orbit
                // or dolly centres on what the camera faces.
                Pivot = transform.position + transform.forward * m_DistanceToCamera;
            }
            else if (GameInputManager.GetButton("Alt Modifier") && U_Input.GetMouseButton(0))
            {
                CameraState = ViewTool.Orbit;
                m_EatMouse = true;

                m_RotationX += GameInputManager.GetAxis(INPUT_MOUSE_X) * m_OrbitSpeed;
                m_RotationY += GameInputManager.GetAxis(INPUT_MOUSE_Y) * m_OrbitSpeed;
                m_RotationY = Mathf.Clamp(m_RotationY, m_MinClamp, m_MaxClamp);

                transform.localRotation = Quaternion.AngleAxis(m_RotationX, Vector3.up);
                transform.localRotation *= Quaternion.AngleAxis(m_RotationY, Vector3.left);

                // Orbit keeps the pivot fixed and moves the camera to sit m_DistanceToCamera
                // behind it along the new rotation.
                transform.position = CalculateCameraPosition(Pivot);
            }

            // Manually control showing and hiding cursor.
            CursorManager.ShowCursor(CameraState != ViewTool.Look);

            // Stored last so the next frame's Alt with right mouse dolly measures movement since
            // this frame.
            m_PrevMousePosition = UnityEngine.Input.mousePosition;
        }

        /// <summary>
        /// Uses a fixed distance of 10 units from the target.
        /// </summary>
        public void Focus(Vector3 target)
        {
            ZoomInternal(target, 10f);
        }

        public void Focus(Vector3 target, float distance)
        {
            ZoomInternal(target, distance);
        }

        /// <summary>
        /// A null or destroyed GameObject is ignored.
        /// </summary>
        public void Focus(GameObject target)
        {
            if (!target)
            {
                return;
            }

            ZoomInternal(target);
        }

        /// <summary>
        /// Pivot and distance change at once. The end position uses the current rotation, so the
        /// camera slides there without turning, and LateGameUpdate then animates the move.
        /// </summary>
        private void ZoomInternal(Vector3 target, float distance)
        {
            Pivot = target;
            m_DistanceToCamera = distance;

            m_PreviousPosition = transform.position;
            m_TargetPosition = CalculateCameraPosition(Pivot);

            m_ZoomProgress = 0;
            m_Zooming = true;
        }

        private void ZoomInternal(GameObject target)
        {
            Vector3 targetPosition = target.transform.position;
            Renderer renderer = target.GetComponent<Renderer>();
            // Without a Renderer, a 10-unit cube around the object's position stands in for its
            // bounds.
            Bounds bounds = renderer != null ? renderer.bounds : new Bounds(targetPosition, Vector3.one * 10f);

            m_DistanceToCamera = CalcMinDistanceToBounds(Camera, bounds);
            // Doubles the tight fit. For example, bounds 4 units wide with a 60° field of view
            // give 2 / tan 30° ≈ 3.46, which becomes ≈ 6.93.
            m_DistanceToCamera += m_DistanceToCamera;

            // The pivot becomes the centre of the bounds rather than the transform position.
            targetPosition = bounds.center;

            ZoomInternal(targetPosition, m_DistanceToCamera);
        }

        private Vector3 CalculateCameraPosition(Vector3 target)
        {
            return transform.localRotation * (Vector3.forward * -m_DistanceToCamera) + target;
        }

        /// <summary>
        /// Converts a horizontal screen distance at the given depth into world units and keeps the
        /// sign of the screen distance.
        /// </summary>
        private float ScreenToWorldDistance(float screenDistance, float distanceFromCamera)
        {
            Vector3 p1 = Camera.ScreenToWorldPoint(Vector3.forward * distanceFromCamera);
            Vector3 p2 = Camera.ScreenToWorldPoint(new Vector3(screenDistance, 0f, distanceFromCamera));
            return CopySign(Vector3.Distance(p1, p2), screenDistance);
        }

        /// <summary>
        /// Returns x with its sign flipped only when x and y have strictly opposite signs; if
        /// either one is zero, x is returned unchanged.
        /// </summary>
        private float CopySign(float x, float y)
        {
            return x >= 0f && y >= 0f || x <= 0f && y <= 0f || x == 0 || y == 0 ? x : -x;
        }

        /// <summary>
        /// Returns the distance as a fraction of the shorter screen side, signed by the dominant
        /// axis, and ties go to the vertical axis. For example, on a 1920×1080 screen a move of
        /// (30, 40) from rhs to lhs gives 50 / 1080 ≈ 0.046, positive because y dominates and grew.
        /// </summary>
        public static float CalcSignedMouseDelta(Vector2 lhs, Vector2 rhs)
        {
            float distanceBetweenPositions = Vector2.Distance(lhs, rhs);
            float pixelSize = 1f / Mathf.Min(Screen.width, Screen.height);

            return !(Mathf.Abs(lhs.x - rhs.x) > Mathf.Abs(lhs.y - rhs.y))
                ? distanceBetweenPositions * pixelSize * ((((lhs.y - rhs.y) > 0) ? 1 : -1))
                : distanceBetweenPositions * pixelSize * ((((lhs.x - rhs.x) > 0) ? 1 : -1));
        }

        /// <summary>
        /// Divides half the largest extent of the bounds by tan of half the vertical field of view,
        /// giving the distance at which that extent just fills the view.
        /// </summary>
        public static float CalcMinDistanceToBounds(Camera cam, Bounds bounds)
        {
            return (Mathf.Max(Mathf.Max(bounds.size.x, bounds.size.y), bounds.size.z) * 0.5f) /
                   Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
