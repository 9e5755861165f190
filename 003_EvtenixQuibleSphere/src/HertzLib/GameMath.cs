using UnityEngine;

namespace Evtenix.HertzLib
{
    public static class GameMath
    {
        /// <summary>
        /// A linear volume (0 to 1) as mixer decibels: 1 is 0 dB, 0.5 about -6 dB; silence is
        /// floored at -80 dB.
        /// </summary>
        public static float VolumeToDB(float volume)
        {
            if (volume <= 0.0001f)
                return -80f;

            return Mathf.Max(-80f, 20f * Mathf.Log10(volume));
        }
    }
}
