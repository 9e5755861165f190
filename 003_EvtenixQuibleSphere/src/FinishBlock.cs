/*
 * Raises the static OnPlayerWin event once, when the player enters the trigger or when Win is
 * called. The won flag blocks repeat wins until Initialize or Stop clears it.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class FinishBlock : MonoBehaviour, IGameEntity
    {
        public delegate void WinEvent();
        public static event WinEvent OnPlayerWin;

        private bool won;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                Win();
            }
        }

        public void Win()
        {
            if (won)
                return;

            won = true;
            OnPlayerWin?.Invoke();
        }

        public void Initialize()
        {
            won = false;
        }

        public void Stop()
        {
            won = false;
        }
    }
}
