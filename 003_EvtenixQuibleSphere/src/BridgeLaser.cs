/*
 * Bobs a group of child objects up and down and can snap itself under a bridge. GameUpdate runs
 * through UpdateManager while the object is enabled. It advances a phase by BobSpeed per second
 * and maps it with PingPong to a height below BobTop. The phase is seeded from the time since
 * level load plus StartOffset, so instances with equal settings move in step; Initialize instead
 * seeds it from StartOffset alone. Speed, start offset and the z position offset come from
 * ObjectVariables and their change events, and each transform edit asks the level editor inspector
 * to refresh.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class BridgeLaser : MonoBehaviour, IGameEntity, IUpdate
    {
        private const string BOB_SPEED_VARIABLE = "Bob Speed";
        private const string POSITION_OFFSET_VARIABLE = "Position Offset";
        private const string START_OFFSET_VARIABLE = "Start Offset";

        [SerializeField]
        private LayerMask m_BridgeLayer = 2;

        [SerializeField]
        private Transform m_ChildObjects = null;

        [SerializeField]
        private float m_BobDistance = 3f;

        [SerializeField]
        private float m_BobSpeed = 1.5f;
        [SerializeField]
        private float m_BobTop = 0f;

        [SerializeField]
        private float m_StartOffset = 0f;
        private float m_BobTime = 0f;

        private float m_PositionOffset = 0f;

        private Vector3 m_ChildPosition = Vector3.zero;
        private RaycastHit m_AlignHit = new RaycastHit();

        private ObjectVariables m_Variables = null;

        public float BobSpeed
        {
            get { return m_BobSpeed; }
            set { m_BobSpeed = value; }
        }

        public float StartOffset
        {
            get { return m_StartOffset; }
            set { m_StartOffset = value; }
        }

        public float PositionOffset
        {
            get { return m_PositionOffset; }
            set
            {
                m_PositionOffset = value;
                ApplyPositionOffset(value);
            }
        }

        public ObjectVariables Variables
        {
            get
            {
                if (!m_Variables)
                {
                    m_Variables = GetComponent<ObjectVariables>();
                }

                return m_Variables;
            }
        }

        private void Start()
        {
            // Every Laser under this object gets a reach of 100.
            Laser[] lasers = GetComponentsInChildren<Laser>();
            for (int i = 0; i < lasers.Length; i++)
            {
                lasers[i].MaxDistance = 100;
            }
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
            Variables.OnFloatChanged += OnVariableChanged;

            // For example, 20 s since load at speed 1.5 with offset 0 gives a phase of 30.
            m_BobTime = Time.timeSinceLevelLoad * m_BobSpeed + m_StartOffset;
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
            Variables.OnFloatChanged -= OnVariableChanged;
        }

        public void Initialize()
        {
            m_BobSpeed = Variables.GetFloat(BOB_SPEED_VARIABLE);
            // Assigned through the property so the offset is applied to the children at once.
            PositionOffset = Variables.GetFloat(POSITION_OFFSET_VARIABLE);

            // Here the phase starts from StartOffset alone rather than from level time, and the
            // children go back to height 0.
            m_BobTime = m_StartOffset;
            ResetPosition();
        }

        public void Stop()
        {
            m_BobTime = Time.timeSinceLevelLoad * m_BobSpeed + m_StartOffset;
            ResetPosition();
        }

        public void GameUpdate()
        {
            m_BobTime += Time.deltaTime * m_BobSpeed;

            m_ChildPosition = m_ChildObjects.localPosition;
            // PingPong keeps the drop within 0..BobDistance. With BobTop 0, distance 3 and phase 4
            // it returns 2, giving y = -2. The children swing between BobTop and BobTop -
            // BobDistance.
            m_ChildPosition.y = (m_BobTop - Mathf.PingPong(m_BobTime, m_BobDistance));
            m_ChildObjects.localPosition = m_ChildPosition;
        }

        private void OnVariableChanged(string fieldName, float value)
        {
            if (fieldName.Equals(BOB_SPEED_VARIABLE))
            {
                // The children are put back at height 0 before the new speed and the recomputed
                // phase take over.
                ResetPosition();
                m_BobSpeed = value;
                m_BobTime = (Time.timeSinceLevelLoad * m_BobSpeed) + m_StartOffset;
            }
            else if (fieldName.Equals(POSITION_OFFSET_VARIABLE))
            {
                PositionOffset = value;
            }
            else if (fieldName.Equals(START_OFFSET_VARIABLE))
            {
                m_StartOffset = value;
                m_BobTime = (Time.timeSinceLevelLoad * m_BobSpeed) + m_StartOffset;
            }
        }

        public void AlignWithBridge()
        {
            // Looks up to 10 units straight above, on the bridge layer only, ignoring triggers.
            if (Physics.Raycast(transform.position, Vector3.up, out m_AlignHit, 10, m_BridgeLayer, QueryTriggerInteraction.Ignore))
            {
                if (m_AlignHit.transform != null)
                {
                    // Under a Bridge the laser sits 2.99 below the bridge's pivot; for any other
                    // hit object, that object's position is copied as is. The rotation is copied
                    // in both cases.
                    transform.position = m_AlignHit.transform.GetComponent<Bridge>() ? new Vector3(m_AlignHit.transform.position.x, m_AlignHit.transform.position.y - 2.99f, m_AlignHit.transform.position.z) : m_AlignHit.transform.position;
                    transform.rotation = m_AlignHit.transform.rotation;

                    LevelEditor.LevelEditorInspector.Instance?.UpdateObjectTransform();
                }
            }
        }

        public void ApplyPositionOffset(float offset)
        {
            // Only the children's local z moves; their bobbing height and x stay as they are.
            Vector3 localPos = m_ChildObjects.localPosition;
            localPos.z = offset;
            m_ChildObjects.localPosition = localPos;

            LevelEditor.LevelEditorInspector.Instance?.UpdateObjectTransform();
        }

        private void ResetPosition()
        {
            Vector3 pos = m_ChildObjects.localPosition;
            pos.y = 0;
            m_ChildObjects.localPosition = pos;

            LevelEditor.LevelEditorInspector.Instance?.UpdateObjectTransform();
        }
    }
}
