/*
 * Clears the player's confusion and blind timers by setting both to zero when a living player
 * enters the trigger. The PlayerStats component is looked up on the first entry and then cached.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class CureBlock : MonoBehaviour
    {
        private PlayerStats m_Player;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                if (!m_Player)
                {
                    m_Player = other.GetComponent<PlayerStats>();
                }

                if (m_Player && !m_Player.Dead)
                {
                    m_Player.Controller.ConfusionTimer = 0f;
                    m_Player.Controller.BlindTimer = 0f;
                }
            }
        }
    }
}
