// Stand-in for DOTween's shortcuts on the engine's UI and physics types (the package is not in the
// repository): fades of a Graphic's colour alpha and of a CanvasGroup, and a rigidbody's rotation.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {

    public static class ShortcutExtensionsModules {

        public static Tweener DOFade(this Graphic target, float endValue, float duration) {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
            return DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).SetTarget(target);
        }

        public static Tweener DORotate(this Rigidbody target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return DOTween.To(() => target.rotation, target.MoveRotation, endValue, duration, mode).SetTarget(target);
        }
    }
}
