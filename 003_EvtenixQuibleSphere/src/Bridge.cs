/*
 * Stretches and turns this object so it spans two points held in ObjectVariables. The Point
 * properties store a value and write it to the variables. OnVector3Changed is subscribed while the
 * object is enabled; it stores incoming values and rebuilds the transform through UpdateMesh.
 * UpdateMesh places the object at the midpoint, scales its z to the distance between the points
 * and aims its forward axis from Point1 to Point2.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class Bridge : MonoBehaviour
    {
        public const string POINT_1_VAR = "Point 1";
        public const string POINT_2_VAR = "Point 2";

        [SerializeField]
        private Vector3 m_Point1 = Vector3.zero;
        [SerializeField]
        private Vector3 m_Point2 = Vector3.zero;
        private Vector3 m_CenterPos = Vector3.zero;
        private Vector3 m_Direction = Vector3.zero;

        private ObjectVariables m_Variables = null;

        public Vector3 Point1
        {
            get { return m_Point1; }
            // The setter only stores the point and writes the variable; it does not call
            // UpdateMesh.
            set
            {
                m_Point1 = value;
                UpdateVariables(POINT_1_VAR, value);
            }
        }

        public Vector3 Point2
        {
            get { return m_Point2; }
            set
            {
                m_Point2 = value;
                UpdateVariables(POINT_2_VAR, value);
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

        private void OnEnable()
        {
            Variables.OnVector3Changed += OnVector3Changed;
        }

        private void OnDisable()
        {
            if (Variables != null)
            {
                Variables.OnVector3Changed -= OnVector3Changed;
            }
        }

        /// <summary>
        /// Only the two point names are handled, and each one rebuilds the transform straight away.
        /// </summary>
        private void OnVector3Changed(string fieldName, Vector3 value)
        {
            if (fieldName.Equals(POINT_1_VAR))
            {
                m_Point1 = value;
                UpdateMesh();
            }
            else if (fieldName.Equals(POINT_2_VAR))
            {
                m_Point2 = value;
                UpdateMesh();
            }
        }

        private void UpdateVariables(string variable, Vector3 value)
        {
            Variables.SetVector3(variable, value);
        }

        public void UpdateMesh()
        {
            // Midpoint example: Point1 (0,0,0) and Point2 (0,0,10) give (0,0,5). The direction's
            // magnitude, 10, becomes the z scale, and the rotation stays identity.
            m_CenterPos = ((m_Point2 - m_Point1) / 2) + m_Point1;
            m_Direction = m_Point1 - m_Point2;

            // Apply new values.
            this.transform.position = m_CenterPos - new Vector3(0, 0.01f, 0);
            this.transform.localScale = new Vector3(this.transform.localScale.x, this.transform.localScale.y, m_Direction.magnitude);
            this.transform.rotation = Quaternion.FromToRotation(Vector3.forward, m_Point2 - m_Point1);

            // Reset the z rotation so it doesn't get messed up when rotations are applied.
            Vector3 euler = transform.eulerAngles;
            // Rotating from forward to the span can add roll about z, so roll is zeroed while yaw
            // and pitch are kept.
            euler.z = 0;
            transform.eulerAngles = euler;
        }
    }
}
