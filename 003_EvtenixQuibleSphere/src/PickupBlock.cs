/*
 * Base for collectible blocks whose visible point spins every frame and counts as picked up while
 * it is inactive. When the player dies, a picked-up point on a block that is not Saved grows from
 * zero back to its original scale over 0.4 seconds. Initialize and Stop show the point again at
 * once and clear Saved. Virtual hooks let subclasses add to enable, disable, initialize, stop and
 * reset.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class PickupBlock : MonoBehaviour, IGameEntity, IUpdate
    {
        [SerializeField]
        private Transform m_Point;

        [SerializeField]
        private float m_PointRotateSpeed = 30f;

        private Vector3 pointScale;

        public Transform Point => m_Point;
        
        public bool PickedUp => !m_Point.gameObject.activeSelf;

        /// <summary>
        /// ResetBlock skips Saved blocks, so their point stays taken after a death.
        /// </summary>
        public bool Saved { get; set; }
        protected Tween pointScaleTween;

        private void Awake()
        {
            // The scale at load is the one every reset restores.
            pointScale = m_Point.localScale;
        }

        private void OnEnable()
        {
            PlayerStats.OnPlayerDie += DoReset;
            UpdateManager.AddUpdate(this);
            OnEnabled();
        }

        protected virtual void OnEnabled()
        {
        }

        private void OnDisable()
        {
            PlayerStats.OnPlayerDie -= DoReset;
            UpdateManager.RemoveUpdate(this);
            OnDisabled();
        }

        protected virtual void OnDisabled()
        {
        }

        public void GameUpdate()
        {
            if (m_Point)
            {
                m_Point.Rotate(Vector3.up * m_PointRotateSpeed * Time.deltaTime);
            }
        }

        public void Initialize()
        {
            ResetPoint(true);
            Saved = false;
            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        public void Stop()
        {
            ResetPoint(true);
            Saved = false;
            OnStop();
        }

        protected virtual void OnStop()
        {
        }

        private void DoReset(Vector3 position)
        {
            ResetBlock();
        }

        public void ResetBlock()
        {
            if (Saved)
            {
                return;
            }
            
            // Any running scale tween is killed first so two tweens never drive the scale at once.
            if (PickedUp && m_Point)
            {
                pointScaleTween?.Kill(false);
                pointScaleTween = null;
                
                m_Point.localScale = Vector3.zero;
                m_Point.gameObject.SetActive(true);
                pointScaleTween = m_Point.DOScale(pointScale, 0.4f);
            }

            OnReset();
        }

        protected virtual void OnReset()
        {
        }

        /// <summary>
        /// Sets the active state and the original scale at once, with no tween.
        /// </summary>
        protected virtual void ResetPoint(bool active = true)
        {
            if (m_Point)
            {
                m_Point.gameObject.SetActive(active);
                m_Point.localScale = pointScale;
            }

        }
    }
}
