// Stand-in for the engine's player loop (the engine is not in the repository): the host runs it
// one frame at a time. A frame, in the engine's order: fixed steps (FixedUpdate, physics and its
// collision messages), Start for scripts that have not started, Update, coroutines, LateUpdate,
// OnGUI, end-of-frame coroutines, then destruction and scene loads asked for during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {

    public static class EngineLoop {

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly FrameSynchronizationContext s_Context = new FrameSynchronizationContext();
        private static float s_FixedTimeAccumulator;

        internal static List<GameObject> GameObjects { get { return new List<GameObject>(s_GameObjects); } }

        internal static void Register(GameObject go) {
            s_GameObjects.Add(go);
        }

        #region Messages

        /// <summary>
        /// True while a scene's builder runs: its objects wake together once it has finished, so
        /// references the builder sets are in place by Awake, as in a scene file.
        /// </summary>
        internal static bool Building;

        internal static void ComponentAdded(Component component) {
            var behaviour = component as MonoBehaviour;
            if(behaviour == null || Building || !component.gameObject.activeInHierarchy) return;
            Wake(behaviour);
        }

        /// <summary>
        /// Awake and OnEnable for every script of a new hierarchy (from Instantiate or a scene).
        /// </summary>
        internal static void HierarchyCreated(GameObject root) {
            if(!root.activeInHierarchy) return;
            foreach(MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>()) {
                if(!behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy) Wake(behaviour);
            }
        }

        private static void Wake(MonoBehaviour behaviour) {
            if(!behaviour.m_Awoken) {
                behaviour.m_Awoken = true;
                behaviour.SendMessageInternal("Awake", null);
            }
            if(behaviour.isActiveAndEnabled && !behaviour.m_Destroyed) behaviour.SendMessageInternal("OnEnable", null);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive) {
            foreach(MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true)) {
                if(behaviour.m_Destroyed) continue;
                if(nowActive) {
                    if(behaviour.gameObject.activeInHierarchy) Wake(behaviour);
                } else {
                    if(behaviour.enabled && behaviour.m_Awoken) behaviour.SendMessageInternal("OnDisable", null);
                    StopCoroutines(behaviour);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour) {
            var mono = behaviour as MonoBehaviour;
            if(mono == null || !behaviour.gameObject.activeInHierarchy) return;
            if(behaviour.enabled) Wake(mono);
            else if(mono.m_Awoken) mono.SendMessageInternal("OnDisable", null);
        }

        /// <summary>
        /// Enabled scripts on active objects, ordered by DefaultExecutionOrder, then creation.
        /// </summary>
        internal static List<MonoBehaviour> LiveBehaviours() {
            var list = new List<MonoBehaviour>();
            foreach(GameObject go in s_GameObjects) {
                if(go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach(Component c in go.Components) {
                    var behaviour = c as MonoBehaviour;
                    if(behaviour != null && !behaviour.m_Destroyed && behaviour.enabled) list.Add(behaviour);
                }
            }
            var ordered = new List<KeyValuePair<int, MonoBehaviour>>();
            foreach(MonoBehaviour b in list) {
                var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(b.GetType(), typeof(DefaultExecutionOrder), true);
                ordered.Add(new KeyValuePair<int, MonoBehaviour>(order != null ? order.order : 0, b));
            }
            var sorted = new List<MonoBehaviour>();
            foreach(var pair in StableSort(ordered)) sorted.Add(pair.Value);
            return sorted;
        }

        private static List<KeyValuePair<int, MonoBehaviour>> StableSort(List<KeyValuePair<int, MonoBehaviour>> items) {
            var indexed = new List<KeyValuePair<int, KeyValuePair<int, MonoBehaviour>>>();
            for(int i = 0; i < items.Count; i++) indexed.Add(new KeyValuePair<int, KeyValuePair<int, MonoBehaviour>>(i, items[i]));
            indexed.Sort((a, b) => a.Value.Key != b.Value.Key ? a.Value.Key.CompareTo(b.Value.Key) : a.Key.CompareTo(b.Key));
            var result = new List<KeyValuePair<int, MonoBehaviour>>();
            foreach(var item in indexed) result.Add(item.Value);
            return result;
        }

        private static void Send(string message) {
            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(behaviour.m_Started && behaviour.isActiveAndEnabled && !behaviour.m_Destroyed) behaviour.SendMessageInternal(message, null);
            }
        }

        /// <summary>
        /// Sends a message with one argument to every live script that has it, such as
        /// OnApplicationFocus(bool).
        /// </summary>
        public static void Broadcast(string message, object argument) {
            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(!behaviour.m_Destroyed) behaviour.SendMessageInternal(message, argument);
            }
        }

        #endregion

        #region Frame

        /// <summary>
        /// Runs one frame of deltaTime seconds.
        /// </summary>
        public static void RunFrame(float deltaTime) {
            if(SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            Time.BeginFrame(deltaTime);

            s_FixedTimeAccumulator += Time.deltaTime;
            // Fixed steps have no cap in this stub, so a one-second frame at fixedDeltaTime 0.02
            // runs about 50 steps; Unity limits a frame's delta by Time.maximumDeltaTime.
            while(s_FixedTimeAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f) {
                s_FixedTimeAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                Send("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                RunCoroutines(CoroutinePhase.FixedUpdate);
                Time.inFixedTimeStep = false;
            }

            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(behaviour.m_Started || behaviour.m_Destroyed || !behaviour.isActiveAndEnabled) continue;
                behaviour.m_Started = true;
                behaviour.SendMessageInternal("Start", null);
            }
            Send("Update");
            s_Context.RunPending();
            RunCoroutines(CoroutinePhase.Update);
            Send("LateUpdate");
            // OnGUI is sent once per frame with no event in this stub; Unity calls it at least
            // twice a frame, for layout and repaint, and again for each input event.
            Send("OnGUI");
            RunCoroutines(CoroutinePhase.EndOfFrame);

            FlushDestroyed();
            SceneManagement.SceneManager.RunPendingLoads();
            // What a scene's objects destroyed while it loaded (duplicates of lasting objects)
            // is gone before the next frame.
            FlushDestroyed();
            Input.EndFrame();
        }

        /// <summary>
        /// Sends OnApplicationQuit and destroys every object, as when the application quits. A new
        /// start then begins as a new run would: at time scale 1, its fixed steps in step with its
        /// first frame, with no quit asked for.
        /// </summary>
        public static void Quit() {
            Broadcast("OnApplicationQuit", null);
            foreach(GameObject go in s_GameObjects.ToArray()) {
                if(!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            }
            s_DestroyQueue.Clear();
            s_Coroutines.Clear();
            SceneManagement.SceneManager.Reset();
            Input.Reset();
            Time.timeScale = 1f;
            s_FixedTimeAccumulator = 0f;
            // A new start reads the preferences from their file again, as a new process does.
            PlayerPrefs.s_Values = null;
            Application.quitRequested = false;
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay) {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void FlushDestroyed() {
            for(int i = 0; i < s_DestroyQueue.Count; i++) {
                KeyValuePair<Object, float> entry = s_DestroyQueue[i];
                if(entry.Value > Time.time) continue;
                s_DestroyQueue.RemoveAt(i--);
                if(!entry.Key.m_Destroyed) DestroyNow(entry.Key);
            }
        }

        /// <summary>
        /// A GameObject goes with its children: every script of the hierarchy gets OnDisable, then
        /// OnDestroy, while all of them can still find each other; then all are gone.
        /// </summary>
        internal static void DestroyNow(Object obj) {
            var go = obj as GameObject;
            if(go != null) {
                MonoBehaviour[] behaviours = go.GetComponentsInChildren<MonoBehaviour>(true);
                foreach(MonoBehaviour b in behaviours) {
                    if(b.m_Awoken && !b.m_Destroyed && b.isActiveAndEnabled) b.SendMessageInternal("OnDisable", null);
                }
                foreach(MonoBehaviour b in behaviours) {
                    if(b.m_Awoken && !b.m_Destroyed) b.SendMessageInternal("OnDestroy", null);
                }
                foreach(Transform t in go.GetComponentsInChildren<Transform>(true)) {
                    foreach(Component c in t.gameObject.Components) {
                        c.m_Destroyed = true;
                        if(c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
                    }
                    t.gameObject.m_Destroyed = true;
                    s_GameObjects.Remove(t.gameObject);
                }
                go.transform.RemoveFromParent();
                return;
            }
            var component = obj as Component;
            if(component != null) {
                // Destroying a Transform does nothing here and reports nothing; Unity also leaves
                // it in place but logs an error.
                if(component is Transform) return;
                DestroyComponent(component);
                component.gameObject.RemoveComponent(component);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component component) {
            var behaviour = component as MonoBehaviour;
            if(behaviour != null && !behaviour.m_Destroyed && behaviour.m_Awoken) {
                if(behaviour.isActiveAndEnabled) behaviour.SendMessageInternal("OnDisable", null);
                behaviour.SendMessageInternal("OnDestroy", null);
            }
            component.m_Destroyed = true;
            if(behaviour != null) StopCoroutines(behaviour);
        }

        #endregion

        #region Coroutines

        internal enum CoroutinePhase { Update, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if(routine == null) throw new ArgumentNullException("routine");
            var coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach(Coroutine c in s_Coroutines) {
                if(ReferenceEquals(c.m_Owner, owner)) c.m_Stopped = true;
            }
        }

        private static void RunCoroutines(CoroutinePhase phase) {
            foreach(Coroutine c in s_Coroutines.ToArray()) {
                if(c.m_Done || c.m_Stopped || c.m_Phase != phase || c.m_StartedFrame == Time.frameCount && phase == CoroutinePhase.Update && c.m_WaitForNextFrame) continue;
                if(c.m_Ready != null && !c.m_Ready()) continue;
                Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done || c.m_Stopped);
        }

        /// <summary>
        /// Runs a coroutine up to its next yield and decides when it goes on.
        /// </summary>
        private static void Step(Coroutine c) {
            while(true) {
                if(c.m_Stopped || c.m_Owner == null) { c.m_Stopped = true; return; }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch(Exception e) {
                    Debug.LogException(e);
                    c.m_Done = true;
                    return;
                }
                if(!more) {
                    c.m_Stack.Pop();
                    if(c.m_Stack.Count == 0) { c.m_Done = true; return; }
                    continue;
                }
                object current = top.Current;
                var nested = current as IEnumerator;
                if(nested != null && !(current is CustomYieldInstruction)) {
                    c.m_Stack.Push(nested);
                    continue;
                }
                Wait(c, current);
                return;
            }
        }

        private static void Wait(Coroutine c, object instruction) {
            c.m_Phase = CoroutinePhase.Update;
            c.m_Ready = null;
            c.m_WaitForNextFrame = true;
            c.m_StartedFrame = Time.frameCount;
            var seconds = instruction as WaitForSeconds;
            var realtime = instruction as WaitForSecondsRealtime;
            var operation = instruction as AsyncOperation;
            var other = instruction as Coroutine;
            var custom = instruction as CustomYieldInstruction;
            if(seconds != null) {
                float until = Time.time + seconds.m_Seconds;
                c.m_Ready = () => Time.time >= until;
            } else if(realtime != null) {
                float until = Time.unscaledTime + realtime.m_Seconds;
                c.m_Ready = () => Time.unscaledTime >= until;
            } else if(instruction is WaitForEndOfFrame) {
                c.m_Phase = CoroutinePhase.EndOfFrame;
                c.m_WaitForNextFrame = false;
            } else if(instruction is WaitForFixedUpdate) {
                c.m_Phase = CoroutinePhase.FixedUpdate;
            } else if(operation != null) {
                c.m_Ready = () => operation.isDone;
            } else if(other != null) {
                c.m_Ready = () => other.m_Done || other.m_Stopped;
            } else if(custom != null) {
                c.m_Ready = () => !custom.keepWaiting;
            }
        }

        #endregion

        /// <summary>
        /// Runs continuations of async methods (await) on the frame loop's thread, during Update,
        /// as the engine does.
        /// </summary>
        private sealed class FrameSynchronizationContext : SynchronizationContext {

            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _pending = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) {
                lock(_pending) _pending.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public void RunPending() {
                while(true) {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock(_pending) {
                        if(_pending.Count == 0) return;
                        item = _pending.Dequeue();
                    }
                    try {
                        item.Key(item.Value);
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public class YieldInstruction {
    }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal EngineLoop.CoroutinePhase m_Phase;
        internal Func<bool> m_Ready;
        internal bool m_WaitForNextFrame;
        internal int m_StartedFrame;
        internal bool m_Done;
        internal bool m_Stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// In Unity this class is a CustomYieldInstruction driven by keepWaiting; here it is a plain
    /// YieldInstruction that EngineLoop.Wait times against Time.unscaledTime.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction {
        internal Action m_Complete;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after Finish has run is never called in this stub; Unity calls it at
        /// once when it is added to an operation that has already completed.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Finish() {
            progress = 1f;
            isDone = true;
            if(completed != null) completed(this);
        }
    }

    /// <summary>
    /// The engine's clock. Time passes only as the host runs frames, so a run is repeatable.
    /// </summary>
    public static class Time {

        public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Inside FixedUpdate this stub still gives the frame's time; Unity gives Time.fixedTime
        /// there.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This stub gives the summed unscaled frame deltas, so the value stands still within a
        /// frame; Unity reads a real clock that also moves between frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static bool inFixedTimeStep { get; internal set; }

        private static float s_DeltaTime;
        private static float s_LevelLoadTime;

        internal static void BeginFrame(float delta) {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            s_DeltaTime = delta * timeScale;
            time += s_DeltaTime;
        }

        internal static void LevelLoaded() {
            s_LevelLoadTime = time;
        }
    }
}
