// Stand-in for DOTween's extension methods (the package is not in the repository): settings
// (SetEase, SetLoops, SetUpdate, SetTarget, OnComplete), control (Kill, IsActive, IsPlaying, IsComplete; a
// null or killed tween is ignored), Sequence building (Append, AppendInterval), and the
// shortcuts on engine types (Transform, RectTransform, AudioSource, Material).
using UnityEngine;

namespace DG.Tweening {

    public static class TweenSettingsExtensions {

        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            if(t != null) t.m_Ease = ease == Ease.Unset ? DOTween.DefaultEase : ease;
            return t;
        }

        /// <summary>Runs the tween loops times; -1 loops for ever. Each loop restarts from the start values.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween {
            if(t == null || t.m_StartupDone) return t;
            t.m_Loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
            if(t.m_Parent != null && t.m_Loops < 0) t.m_Loops = 1;
            return t;
        }

        /// <summary>isIndependentUpdate: the tween runs on unscaled time, so it plays at timeScale 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
            if(t != null) t.m_IndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween {
            if(t != null) t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            if(t != null) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) {
            if(s != null && !s.m_StartupDone) s.Add(s.m_Duration, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval) {
            if(s != null && !s.m_StartupDone) s.AddInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions {

        /// <summary>
        /// Kills the tween; with complete, first sends it to its end (end values set, onComplete
        /// called). A tween nested in a Sequence is controlled by the sequence and is not killed.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false) {
            if(t == null || !t.m_Active || t.m_Parent != null) return;
            if(complete) t.CompleteNow();
            t.Kill();
            DOTween.Unregister(t);
        }

        /// <summary>False once the tween is killed (a completed tween is killed).</summary>
        public static bool IsActive(this Tween t) {
            return t != null && t.m_Active;
        }

        /// <summary>False for a killed (or completed and so killed) tween.</summary>
        public static bool IsPlaying(this Tween t) {
            return t != null && t.m_Active && t.m_Playing && !t.m_Complete;
        }

        /// <summary>True while onComplete runs; false once the tween is killed.</summary>
        public static bool IsComplete(this Tween t) {
            return t != null && t.m_Active && t.m_Complete;
        }
    }

    public static class ShortcutExtensions {

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return DOTween.To(() => target.rotation, q => target.rotation = q, endValue, duration, mode).SetTarget(target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return DOTween.To(() => target.localRotation, q => target.localRotation = q, endValue, duration, mode).SetTarget(target);
        }

        /// <summary>
        /// Shakes localPosition: vibrato moves a second in random directions, strength far at
        /// first and less towards the end (fadeOut), back at the start position at the end.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) {
            return DOTween.Create(() => target.localPosition, v => target.localPosition = v, duration, start => {
                int count = Mathf.Max(2, (int)(vibrato * duration));
                var points = new Vector3[count + 1];
                Vector3 direction = RandomDirection();
                points[0] = start;
                for(int i = 1; i < count; i++) {
                    float reach = fadeOut ? strength * (1f - (float)i / count) : strength;
                    direction = Quaternion.AngleAxis(Random.Range(180f - randomness, 180f + randomness), RandomDirection()) * direction;
                    Vector3 offset = direction.normalized * reach;
                    if(snapping) offset = new Vector3(Mathf.Round(offset.x), Mathf.Round(offset.y), Mathf.Round(offset.z));
                    points[i] = start + offset;
                }
                points[count] = start;
                return t => {
                    float at = Mathf.Clamp01(t) * count;
                    int i = Mathf.Min((int)at, count - 1);
                    return Vector3.LerpUnclamped(points[i], points[i + 1], at - i);
                };
            }).SetEase(Ease.Linear).SetTarget(target);
        }

        private static Vector3 RandomDirection() {
            var v = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.up;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = snapping ? Round(v) : v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) {
            return DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(snapping ? Mathf.Round(x) : x, target.anchoredPosition.y), endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return DOTween.To(() => target.anchorMin, v => target.anchorMin = snapping ? Round(v) : v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return DOTween.To(() => target.anchorMax, v => target.anchorMax = snapping ? Round(v) : v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration) {
            return DOTween.To(() => target.pivot, v => target.pivot = v, endValue, duration).SetTarget(target);
        }

        private static Vector2 Round(Vector2 v) { return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)); }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) {
            return DOTween.To(() => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }

        /// <summary>Fades the alpha of the material's main colour ("_Color").</summary>
        public static Tweener DOFade(this Material target, float endValue, float duration) {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }
    }
}
