// Stand-in for the engine's UnityEngine.Events (the engine is not in the repository): callbacks
// that listeners subscribe to; Invoke calls them in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase {
        /// <summary>
        /// Only runtime listeners exist in this stub; Unity also keeps persistent calls set in the
        /// Inspector, serializes them and invokes them.
        /// </summary>
        [NonSerialized] private List<Delegate> m_Listeners = new List<Delegate>();

        protected List<Delegate> Listeners {
            get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); }
        }

        protected void Add(Delegate listener) { Listeners.Add(listener); }

        protected void Remove(Delegate listener) { Listeners.Remove(listener); }

        public void RemoveAllListeners() { Listeners.Clear(); }

        protected Delegate[] Snapshot() { return Listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke() {
            foreach(Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0) {
            foreach(Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
