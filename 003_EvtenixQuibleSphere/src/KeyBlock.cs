/*
 * Key pickup that toggles a target Toggleable when the player collects its point, and takes on the
 * target's colour. The target comes from the Target object variable at Start and Initialize and
 * from editor edits, and it is cleared if the target is deleted. SetTarget moves the colour
 * subscription from the old target to the new one and recolours the key, using white when there is
 * no target. In the level editor it draws a line from the key point to just above the target.
 */
using DG.Tweening;
using Evtenix.QuibleSphere.Helpers;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class KeyBlock : PickupBlock, LevelEditor.IGizmos
    {
        [SerializeField]
        private Toggleable m_Target = null;
        [SerializeField]
        private ParticleSystem m_KeyParticles = null;

        private ObjectVariables m_Variables;
        private Renderer[] m_Renderers;

        private const string TARGET_VARIABLE = "Target";

        public Toggleable Target { get { return m_Target; } set { SetTarget(value); } }

        private void Start()
        {
            GetAllComponents();

            // The ?. operator yields null when no object is set, and SetTarget turns that into a
            // white key.
            SetTarget(m_Variables.GetObject(TARGET_VARIABLE)?.GetComponent<Toggleable>());
        }

        protected override void OnEnabled()
        {
            GetAllComponents();

            PlayerStats.OnPickupPoint += OnPlayerPickup;
            LevelEditorGL.Add(this);

            m_Variables.OnObjectChanged += OnObjectChanged;

            LevelManager.OnObjectDeleted += OnObjectDeleted;

            // Subscribes again to the current target's colour changes after a disable removed the
            // subscription.
            if (m_Target)
            {
                m_Target.OnColorChanged += OnDoorColorChanged;
            }
        }

        protected override void OnDisabled()
        {
            GetAllComponents();

            PlayerStats.OnPickupPoint -= OnPlayerPickup;
            LevelEditorGL.Remove(this);

            m_Variables.OnObjectChanged -= OnObjectChanged;

            LevelManager.OnObjectDeleted -= OnObjectDeleted;

            // A disabled or deleted key no longer follows its target's colour.
            if (m_Target)
            {
                m_Target.OnColorChanged -= OnDoorColorChanged;
            }
        }

        private void OnObjectDeleted(LevelEditorObject obj)
        {
            // Targets are matched by the instance ID of the deleted object's GameObject. The
            // stored variable is then set to -1.
            if (m_Target != null && obj.gameObject.GetInstanceID() == m_Target.gameObject.GetInstanceID())
            {
                SetTarget(null);
                m_Variables.SetObject(TARGET_VARIABLE, -1);
            }
        }

        private void OnObjectChanged(string fieldName, LevelEditorObject value)
        {
            // The field name Target Door is accepted as well as Target.
            if (fieldName.Equals(TARGET_VARIABLE) || fieldName.Equals("Target Door"))
            {
                SetTarget(value?.GetComponent<Toggleable>());
            }
        }

        protected override void OnInitialize()
        {
            SetTarget(m_Variables.GetObject(TARGET_VARIABLE)?.GetComponent<Toggleable>());
        }

        private void OnPlayerPickup(Vector3 position, PickupType type, Collider other)
        {
            // All pickups share this event, so each key checks that the collider is its own point
            // and that the point has not been picked up already.
            if (type == PickupType.Key && other.transform == Point && !PickedUp)
            {
                if (m_Target)
                {
                    m_Target.Toggle();
                }

                // Any running scale tween on the point is killed first, so two tweens never drive
                // its scale at once.
                pointScaleTween?.Kill();
                pointScaleTween = Point.DOScale(Vector3.zero, 0.4f).OnComplete(() =>
                {
                    Point.gameObject.SetActive(false);
                });

                m_KeyParticles.ToggleEmission(false);
            }
        }

        protected override void OnReset()
        {
            m_KeyParticles.ToggleEmission(true);
        }

        protected override void ResetPoint(bool active = true)
        {
            base.ResetPoint(active);

            m_KeyParticles.ToggleEmission(active);
        }

        public void DrawLevelEditorGizmos()
        {
            if (m_Target)
            {
                // The line ends 3.5 units above the target's origin and is drawn in the target's
                // colour.
                LevelEditorGizmos.DrawLine(Point.position, m_Target.transform.position + new Vector3(0, 3.5f, 0), m_Target.Color);
            }
        }

        private void GetAllComponents()
        {
            if (m_Variables == null)
            {
                m_Variables = GetComponent<ObjectVariables>();
            }

            if (m_Renderers == null)
            {
                // Renderers are taken from the point only, so only the key itself is recoloured.
                m_Renderers = Point.GetComponentsInChildren<Renderer>();
            }
        }

        private void SetTarget(Toggleable target)
        {
            if (m_Target)
            {
                m_Target.OnColorChanged -= OnDoorColorChanged;
            }

            GetAllComponents();

            m_Target = target;

            if (m_Target)
            {
                m_Target.OnColorChanged += OnDoorColorChanged;
            }

            // A key without a target is shown in white.
            SetColor(m_Target == null ? Color.white : m_Target.Color);
        }

        private void SetColor(Color color)
        {
            for (int i = 0; i < m_Renderers.Length; i++)
            {
                m_Renderers[i].material.color = color;
                m_KeyParticles.SetStartColor(color);
            }
        }

        private void OnDoorColorChanged(Color color)
        {
            SetColor(color);
        }
    }
}
