// Stand-in for DOTween's Ease (the package is not in the repository): the easing curves the game
// names and the default one, numbered as in the package and computed for real. A curve maps the
// time through a loop (0 to 1) to the share of the change applied.
using System;

namespace DG.Tweening {

    public enum Ease {
        Unset = 0,
        Linear = 1,
        InOutSine = 4,
        OutQuad = 6,
        OutCubic = 9,
        InOutQuart = 13,
    }

    internal static class EaseCurves {

        public static float Evaluate(Ease ease, float t) {
            if(t <= 0f) return 0f;
            if(t >= 1f) return 1f;
            switch(ease) {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutQuart: return InOut(t, 4);
                default: return Out(t, 2);
            }
        }

        private static float Out(float t, int power) { return 1f - (float)Math.Pow(1 - t, power); }

        private static float InOut(float t, int power) {
            return t < 0.5f ? (float)Math.Pow(2, power - 1) * (float)Math.Pow(t, power) : 1f - (float)Math.Pow(-2 * t + 2, power) / 2f;
        }
    }
}
