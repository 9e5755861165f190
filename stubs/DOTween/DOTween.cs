// Stand-in for DOTween's static class and its update loop (the package is not in the
// repository). Tweens are driven by a hidden component on a "[DOTween]" GameObject (kept across
// scene loads) made on first use: its Update moves every running tween on by Time.deltaTime, or
// Time.unscaledDeltaTime for tweens with SetUpdate(true). A tween starts at the first update after
// the frame it was made in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

    public static class DOTween {

        internal const Ease DefaultEase = Ease.OutQuad;

        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static DOTweenComponent s_Driver;

        public static Sequence Sequence() {
            var sequence = new Sequence();
            Register(sequence);
            return sequence;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return To(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) {
            return To(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
            return To(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
            return To(getter, setter, endValue, duration, LerpColor);
        }

        /// <summary>
        /// A rotation to endValue (Euler angles): Fast takes the shortest way, FastBeyond360 turns
        /// by the full difference of the angles, LocalAxisAdd/WorldAxisAdd turn by endValue from
        /// the start about the local/world axes.
        /// </summary>
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return Create(getter, setter, duration, start => {
                Vector3 from = start.eulerAngles;
                switch(mode) {
                    case RotateMode.LocalAxisAdd: return t => start * Quaternion.Euler(endValue * t);
                    case RotateMode.WorldAxisAdd: return t => Quaternion.Euler(endValue * t) * start;
                    case RotateMode.FastBeyond360: return t => Quaternion.Euler(from + (endValue - from) * t);
                    default: {
                        Vector3 change = new Vector3(DeltaAngle(from.x, endValue.x), DeltaAngle(from.y, endValue.y), DeltaAngle(from.z, endValue.z));
                        return t => Quaternion.Euler(from + change * t);
                    }
                }
            });
        }

        /// <summary>Tweens only the alpha of a colour.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) {
            return Create(getter, setter, duration, start => t => {
                Color c = getter();
                c.a = Mathf.LerpUnclamped(start.a, endValue, t);
                return c;
            });
        }

        /// <summary>
        /// A tween of any value type, interpolated by lerp(start, end, easedTime); the eased
        /// time may leave 0..1 for overshooting eases. Shortcuts for further types are written with
        /// this or the typed overloads, then .SetTarget(theObject).
        /// </summary>
        public static Tweener To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) {
            return Create(getter, setter, duration, start => t => lerp(start, endValue, t));
        }

        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, float duration, Func<T, Func<float, T>> prepare) {
            var tweener = new ValueTweener<T>(getter, setter, duration, prepare);
            tweener.m_Ease = DefaultEase;
            Register(tweener);
            return tweener;
        }

        /// <summary>The shortest turn from one angle to another, -180 to 180 degrees.</summary>
        private static float DeltaAngle(float from, float to) {
            float delta = (to - from) % 360f;
            if(delta > 180f) delta -= 360f;
            if(delta < -180f) delta += 360f;
            return delta;
        }

        private static Color LerpColor(Color a, Color b, float t) {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        #region Control of all tweens

        public static int KillAll(bool complete = false) {
            int count = 0;
            foreach(Tween t in s_Tweens.ToArray()) {
                if(!t.m_Active) continue;
                if(complete) t.CompleteNow();
                t.Kill();
                count++;
            }
            s_Tweens.Clear();
            return count;
        }

        public static int PauseAll() { return SetPlaying(false); }

        public static int PlayAll() { return SetPlaying(true); }

        private static int SetPlaying(bool playing) {
            int count = 0;
            foreach(Tween t in s_Tweens) {
                if(!t.m_Active || t.m_Playing == playing || t.m_Complete) continue;
                t.m_Playing = playing;
                count++;
            }
            return count;
        }

        #endregion

        #region Update loop

        internal static void Register(Tween tween) {
            if(s_Driver == null) {
                // A driver destroyed without OnDestroy (the engine quit) leaves stale tweens.
                if(!ReferenceEquals(s_Driver, null)) s_Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Driver = go.AddComponent<DOTweenComponent>();
            }
            s_Tweens.Add(tween);
        }

        internal static void Unregister(Tween tween) {
            s_Tweens.Remove(tween);
        }

        internal static void Update() {
            float delta = Time.deltaTime, unscaled = Time.unscaledDeltaTime;
            foreach(Tween t in s_Tweens.ToArray()) {
                if(!t.m_Active || !t.m_Playing || t.m_Parent != null || t.m_CreatedFrame == Time.frameCount) continue;
                t.Advance((t.m_IndependentUpdate ? unscaled : delta) * t.timeScale);
            }
            s_Tweens.RemoveAll(t => !t.m_Active);
        }

        internal static void DriverDestroyed(DOTweenComponent driver) {
            if(!ReferenceEquals(driver, s_Driver)) return;
            s_Driver = null;
            s_Tweens.Clear();
        }

        #endregion
    }

    /// <summary>The hidden component whose Update moves the tweens on.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour {

        private void Update() {
            DOTween.Update();
        }

        private void OnDestroy() {
            DOTween.DriverDestroyed(this);
        }
    }
}
