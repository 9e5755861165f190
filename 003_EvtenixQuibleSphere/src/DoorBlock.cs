/*
 * Door driven through the Toggleable base. Toggling on shrinks and then hides the door, and
 * toggling off brings it back with a tween. Its colour comes from the Door Color variable, kept
 * current through the change event, and is applied to every renderer under the door, including the
 * emission colour.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class DoorBlock : Toggleable
    {
        [SerializeField]
        private Transform m_Door = null;

        public Transform Door { get { return m_Door; } }

        private Collider m_DoorCollider;
        private Renderer[] m_DoorRenderers;

        private const string DOOR_COLOR_VARIABLE = "Door Color";

        private void Awake()
        {
            m_DoorCollider = m_Door.GetComponent<Collider>();
            m_DoorRenderers = m_Door.GetComponentsInChildren<Renderer>();

            // Like Initialize and Stop, Awake shows the door only when not StartToggled.
            m_Door.gameObject.SetActive(!StartToggled);
        }

        public void OpenDoor()
        {
            // The collider goes off at once so the player can pass while the 0.4 s shrink runs.
            // The object is only deactivated once the tween completes.
            m_DoorCollider.enabled = false;
            m_Door.DOScale(0f, 0.4f).OnComplete(() => { m_Door.gameObject.SetActive(false); });
        }

        protected override void OnEnabled()
        {
            Variables.OnColorChanged += OnVariablesChanged;
        }
        protected override void OnDisabled()
        {
            Variables.OnColorChanged -= OnVariablesChanged;
        }

        protected override void OnInitialize()
        {
            Color = Variables.GetColor(DOOR_COLOR_VARIABLE);

            // Undoes any half-finished opening by turning the collider back on and restoring full
            // scale, before visibility is decided.
            m_DoorCollider.enabled = true;
            m_Door.localScale = Vector3.one;
            m_Door.gameObject.SetActive(!StartToggled);
        }
        protected override void OnStop()
        {
            m_DoorCollider.enabled = true;
            m_Door.localScale = Vector3.one;
            m_Door.gameObject.SetActive(!StartToggled);
        }
        protected override void OnReset()
        {
            // Unlike OnStop, this always shows the door and tweens it back to full size instead of
            // snapping.
            m_DoorCollider.enabled = true;
            m_Door.gameObject.SetActive(true);
            m_Door.DOScale(Vector3.one, 0.4f);
        }

        private void OnVariablesChanged(string fieldName, Color value)
        {
            if (fieldName.Equals(DOOR_COLOR_VARIABLE))
            {
                Color = value;
            }
        }

        protected override void OnSetColor(Color color)
        {
            // Fetches the renderers here if Awake has not cached them yet.
            if (m_DoorRenderers == null)
            {
                m_DoorRenderers = m_Door.GetComponentsInChildren<Renderer>();
            }
            for (int i = 0; i < m_DoorRenderers.Length; i++)
            {
                m_DoorRenderers[i].material.color = color;
                // Setting _EmissionColor as well makes the glow match the base colour.
                m_DoorRenderers[i].material.SetColor("_EmissionColor", color);
            }
        }

        protected override void OnToggled(bool toggle)
        {
            if (toggle)
            {
                OpenDoor();
                return;
            }
            else
            {
                m_DoorCollider.enabled = true;
                m_Door.gameObject.SetActive(true);
                m_Door.DOScale(Vector3.one, 0.4f);
            }
        }
    }
}
