/*
 * Raises a serialized UnityEvent when a collider tagged Player enters this object's trigger
 * collider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Evtenix.QuibleSphere.Other
{
    internal class EventTrigger : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent m_TriggerEnter = new UnityEvent();

        public UnityEvent TriggerEnter => m_TriggerEnter;

        private void OnTriggerEnter(Collider other)
        {
            // Colliders with any other tag are ignored.
            if (other.CompareTag("Player"))
            {
                m_TriggerEnter.Invoke();
            }
        }
    }
}
