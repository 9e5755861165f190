/*
 * Extension helpers for checking a Vector2 for NaN, switching a particle system's emission,
 * setting its start colour and parsing floats.
 */
using System.Globalization;

using UnityEngine;

namespace Evtenix.QuibleSphere.Helpers
{
    public static class Extensions
    {
        public static bool IsNaN(this Vector2 vector)
        {
            // True when either component is NaN.
            return float.IsNaN(vector.x) || float.IsNaN(vector.y);
        }

        public static void ToggleEmission(this ParticleSystem particles, bool enabled)
        {
            // The module is a struct, but its setters write through to the particle system, so
            // changing this local copy is enough.
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.enabled = enabled;
        }

        public static void SetStartColor(this ParticleSystem particles, Color color)
        {
            ParticleSystem.MainModule main = particles.main;
            main.startColor = color;
        }

        /// <summary>
        /// Numbers are read and written in the invariant culture, as the level files hold them.
        /// </summary>
        public static bool TryFloatParse(this string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Unlike TryFloatParse, text that is not a number throws.
        /// </summary>
        public static float ParseFloat(this string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
