// Stand-in for DOTween's tweens (the package is not in the repository): Tween, Tweener and
// Sequence. A tween's time runs from 0 to duration × loops (after its delay); each frame the
// driver (DOTween.cs) moves it on and it sets its value through its setter with the ease applied.
// At the end it calls onComplete and is killed. A tween inside a Sequence is moved by the sequence.
using System;
using System.Collections.Generic;

namespace DG.Tweening {

    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween {

        public float timeScale = 1f;
        /// <summary>The object the tween changes (set by the shortcuts, or SetTarget).</summary>
        public object target;
        public TweenCallback onComplete;

        internal float m_Duration;
        internal float m_Position;
        internal int m_Loops = 1;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_IndependentUpdate;
        internal bool m_Active = true;
        internal bool m_Playing = true;
        internal bool m_Complete;
        internal bool m_StartupDone;
        internal Sequence m_Parent;
        internal int m_CreatedFrame;

        internal Tween() {
            m_CreatedFrame = UnityEngine.Time.frameCount;
        }

        /// <summary>Time of one run through all loops; infinite loops run for ever.</summary>
        internal float FullDuration {
            get { return m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops; }
        }

        /// <summary>Reads the start values. False if the tween was killed instead.</summary>
        internal abstract bool Startup();

        /// <summary>Sets the values for loop index loop at time t (0 to 1) of that loop. False if killed.</summary>
        internal abstract bool Render(int loop, float t);

        /// <summary>Moves on by elapsed seconds.</summary>
        internal void Advance(float elapsed) {
            GoTo(m_Position + elapsed);
            if(m_Complete && m_Parent == null) Kill();
        }

        /// <summary>
        /// Puts the tween at position seconds; calls onComplete on reaching
        /// the end of the last loop.
        /// </summary>
        internal void GoTo(float position) {
            if(!m_Active) return;
            if(!m_StartupDone) {
                if(!Startup()) return;
                m_StartupDone = true;
            }
            float full = m_Duration > 0f ? FullDuration : 0f;
            bool ends = position >= full;
            if(ends) position = full;
            m_Position = position;
            int loop;
            float t;
            if(ends) {
                loop = Math.Max(m_Loops, 1) - 1;
                t = 1f;
            } else {
                loop = (int)(position / m_Duration);
                t = (position - loop * m_Duration) / m_Duration;
            }
            if(!Render(loop, t) || !ends || m_Complete) return;
            m_Complete = true;
            Call(onComplete);
        }

        /// <summary>Goes to the end (a tween that loops for ever has no end) and calls onComplete.</summary>
        internal void CompleteNow() {
            if(!m_Active || m_Complete || m_Loops < 0) return;
            GoTo(FullDuration);
        }

        internal void Kill() {
            if(!m_Active) return;
            m_Active = false;
            m_Playing = false;
            var sequence = this as Sequence;
            if(sequence != null) sequence.KillNested();
        }

        /// <summary>
        /// False if the target is an engine object that was destroyed: the tween is then killed
        /// silently.
        /// </summary>
        internal bool TargetAlive() {
            var obj = target as UnityEngine.Object;
            if(ReferenceEquals(obj, null) || obj != null) return true;
            m_Active = false;
            m_Playing = false;
            return false;
        }

        internal static void Call(TweenCallback callback) {
            if(callback == null) return;
            try {
                callback();
            } catch(Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween {
    }

    /// <summary>
    /// A tweener of a value of type T: at start it reads the value and lets prepare turn it into
    /// a function from eased time (0 to 1) to the value to set.
    /// </summary>
    internal sealed class ValueTweener<T> : Tweener {

        private readonly DOGetter<T> m_Getter;
        private readonly DOSetter<T> m_Setter;
        private readonly Func<T, Func<float, T>> m_Prepare;
        private Func<float, T> m_Evaluate;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, float duration, Func<T, Func<float, T>> prepare) {
            m_Getter = getter;
            m_Setter = setter;
            m_Duration = Math.Max(duration, 0f);
            m_Prepare = prepare;
        }

        internal override bool Startup() {
            if(!TargetAlive()) return false;
            try {
                m_Evaluate = m_Prepare(m_Getter());
                return true;
            } catch(Exception e) {
                UnityEngine.Debug.LogWarning("DOTween: a tween could not read its start value and was killed: " + e.Message);
                Kill();
                return false;
            }
        }

        internal override bool Render(int loop, float t) {
            if(!TargetAlive()) return false;
            try {
                m_Setter(m_Evaluate(EaseCurves.Evaluate(m_Ease, t)));
                return true;
            } catch(Exception e) {
                UnityEngine.Debug.LogWarning("DOTween: a tween could not set its value and was killed: " + e.Message);
                Kill();
                return false;
            }
        }
    }

    /// <summary>
    /// Tweens and intervals on one timeline. Nested tweens start when the sequence reaches them
    /// (reading their start values then) and call their own onComplete as they end.
    /// </summary>
    public sealed class Sequence : Tween {

        private struct Item {
            public float at;
            public Tween tween;
        }

        private readonly List<Item> m_Items = new List<Item>();
        private int m_RenderedLoop;

        internal Sequence() {
            m_Ease = Ease.Linear;
        }

        internal void Add(float at, Tween tween) {
            if(tween == null || tween.m_Parent != null || !tween.m_Active) return;
            DOTween.Unregister(tween);
            tween.m_Parent = this;
            if(tween.m_Loops < 0) tween.m_Loops = 1;
            m_Items.Add(new Item { at = at, tween = tween });
            m_Duration = Math.Max(m_Duration, at + tween.FullDuration);
        }

        internal void AddInterval(float interval) {
            m_Duration += Math.Max(interval, 0f);
        }

        internal override bool Startup() {
            return true;
        }

        internal override bool Render(int loop, float t) {
            if(loop != m_RenderedLoop) {
                // A new loop: the last one ends, and its tweens play again from their starts.
                RenderAt(m_Duration);
                foreach(Item item in m_Items) {
                    item.tween.m_Complete = false;
                    item.tween.m_Position = 0f;
                }
                m_RenderedLoop = loop;
            }
            RenderAt(EaseCurves.Evaluate(m_Ease, t) * m_Duration);
            return true;
        }

        private void RenderAt(float time) {
            foreach(Item item in m_Items) {
                Tween tween = item.tween;
                float local = time - item.at;
                if(!tween.m_Active || local < 0f || tween.m_Complete) continue;
                tween.GoTo(local);
            }
        }

        internal void KillNested() {
            foreach(Item item in m_Items) item.tween.Kill();
        }
    }
}
