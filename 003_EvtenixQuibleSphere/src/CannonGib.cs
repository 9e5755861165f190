/*
 * One breakable piece of a cannon. It stays kinematic and gravity-free until Explode turns on
 * physics, pushes it and schedules a fade-out. ResetGib freezes it again and fades its materials
 * back in. Every pending wait or fade is held in m_FadeTweens, so either call kills the earlier
 * ones before starting new tweens.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(Rigidbody), typeof(MeshRenderer))]
    internal class CannonGib : MonoBehaviour
    {
        private Rigidbody m_Rig = null;
        private Renderer[] m_Renderers = null;
        private List<Tween> m_FadeTweens = new List<Tween>();

        private void Awake()
        {
            if (m_Rig == null)
            {
                m_Rig = GetComponent<Rigidbody>();
            }

            if (m_Renderers == null)
            {
                m_Renderers = GetComponentsInChildren<Renderer>();
            }

            m_Rig.useGravity = false;
            m_Rig.isKinematic = true;
        }

        public void Explode(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            m_Rig.useGravity = true;
            m_Rig.isKinematic = false;
            m_Rig.AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, mode);
            DoFadeOut();
        }

        private void DoFadeOut()
        {
            // Kills and removes the front entry once per entry, which empties the list.
            for (int i = m_FadeTweens.Count - 1; i >= 0; i--)
            {
                m_FadeTweens[0]?.Kill();
                m_FadeTweens.RemoveAt(0);
            }

            for (int i = 0; i < m_Renderers.Length; i++)
            {
                // The material's "_Mode" is switched before any fade starts.
                m_Renderers[i].material.SetFloat("_Mode", 2);
            }

            // The gib stays visible for 10 s, then fades to alpha 0 over 1 s on unscaled time. The
            // wait is listed with the fades, so a reset or a new explosion cancels it too.
            m_FadeTweens.Add(DOTween.Sequence().AppendInterval(10).OnComplete(() =>
            {
                for (int i = 0; i < m_Renderers.Length; i++)
                {
                    Tweener fade = m_Renderers[i].material.DOFade(0, 1).SetUpdate(true);
                    m_FadeTweens.Add(fade);
                }
            }));
        }

        public void ResetGib()
        {
            // The cannon collects inactive children and may reset gibs before their Awake runs, so
            // the references are fetched here as well.
            if (m_Rig == null)
            {
                m_Rig = GetComponent<Rigidbody>();
            }

            if (m_Renderers == null)
            {
                m_Renderers = GetComponentsInChildren<Renderer>();
            }

            m_Rig.useGravity = false;
            m_Rig.isKinematic = true;

            for (int i = m_FadeTweens.Count - 1; i >= 0; i--)
            {
                m_FadeTweens[0]?.Kill();
                m_FadeTweens.RemoveAt(0);
            }

            for (int i = 0; i < m_Renderers.Length; i++)
            {
                // The loop variable is copied because the lambda runs later, after i has moved on.
                int j = i;
                // Alpha returns to 1 over 0.5 s on unscaled time; only then is "_Mode" set back to
                // 0.
                Tweener fade = m_Renderers[i].material.DOFade(1, 0.5f).SetUpdate(true).OnComplete(() => m_Renderers[j].material.SetFloat("_Mode", 0));
                m_FadeTweens.Add(fade);
            }
        }
    }
}
