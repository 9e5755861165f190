// Stand-in for the engine's player loop (the engine is not in the repository): the host runs it
// one frame at a time. Each frame advances Time, calls Start on scripts that have not started,
// then Update and LateUpdate, then destroys what was destroyed during the frame.
using System.Collections.Generic;

namespace UnityEngine {

    public static class EngineLoop {

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();

        internal static IEnumerable<GameObject> GameObjects { get { return s_GameObjects.ToArray(); } }

        internal static void Register(GameObject go) {
            s_GameObjects.Add(go);
        }

        internal static void ComponentAdded(Component component) {
            var behaviour = component as MonoBehaviour;
            if(behaviour == null || !component.gameObject.activeInHierarchy) return;
            Wake(behaviour);
        }

        private static void Wake(MonoBehaviour behaviour) {
            if(!behaviour.m_Awoken) {
                behaviour.m_Awoken = true;
                behaviour.SendMessageInternal("Awake");
            }
            if(behaviour.isActiveAndEnabled && !behaviour.m_Destroyed) behaviour.SendMessageInternal("OnEnable");
        }

        internal static void ActiveChanged(GameObject go) {
            foreach(MonoBehaviour behaviour in BehavioursOf(go)) {
                if(go.activeInHierarchy) Wake(behaviour);
                else if(behaviour.enabled) behaviour.SendMessageInternal("OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour) {
            var mono = behaviour as MonoBehaviour;
            if(mono == null || !behaviour.gameObject.activeInHierarchy) return;
            if(behaviour.enabled) Wake(mono);
            else mono.SendMessageInternal("OnDisable");
        }

        private static List<MonoBehaviour> BehavioursOf(GameObject go) {
            var list = new List<MonoBehaviour>();
            foreach(Component c in go.Components) {
                var behaviour = c as MonoBehaviour;
                if(behaviour != null && !behaviour.m_Destroyed) list.Add(behaviour);
            }
            return list;
        }

        private static List<MonoBehaviour> LiveBehaviours() {
            var list = new List<MonoBehaviour>();
            foreach(GameObject go in s_GameObjects) {
                if(go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach(MonoBehaviour behaviour in BehavioursOf(go)) {
                    if(behaviour.enabled) list.Add(behaviour);
                }
            }
            return list;
        }

        /// <summary>
        /// Runs one frame of deltaTime seconds.
        /// </summary>
        public static void RunFrame(float deltaTime) {
            Time.Advance(deltaTime);
            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(behaviour.m_Started || behaviour.m_Destroyed) continue;
                behaviour.m_Started = true;
                behaviour.SendMessageInternal("Start");
            }
            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(behaviour.m_Started && behaviour.isActiveAndEnabled) behaviour.SendMessageInternal("Update");
            }
            foreach(MonoBehaviour behaviour in LiveBehaviours()) {
                if(behaviour.m_Started && behaviour.isActiveAndEnabled) behaviour.SendMessageInternal("LateUpdate");
            }
            FlushDestroyed();
            Input.EndFrame();
        }

        /// <summary>
        /// Destroys every object, as when the application quits.
        /// </summary>
        public static void Quit() {
            foreach(GameObject go in s_GameObjects.ToArray()) {
                if(!go.m_Destroyed) DestroyNow(go);
            }
            s_DestroyQueue.Clear();
        }

        internal static void ScheduleDestroy(Object obj) {
            if(!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        private static void FlushDestroyed() {
            while(s_DestroyQueue.Count > 0) {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                if(!obj.m_Destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj) {
            var go = obj as GameObject;
            if(go != null) {
                for(int i = go.transform.childCount - 1; i >= 0; i--) DestroyNow(go.transform.GetChild(i).gameObject);
                foreach(Component c in new List<Component>(go.Components)) DestroyComponent(c);
                go.m_Destroyed = true;
                go.transform.SetParent(null);
                s_GameObjects.Remove(go);
                return;
            }
            var component = obj as Component;
            if(component != null) {
                DestroyComponent(component);
                component.gameObject.RemoveComponent(component);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component component) {
            var behaviour = component as MonoBehaviour;
            if(behaviour != null && !behaviour.m_Destroyed && behaviour.m_Awoken) {
                if(behaviour.isActiveAndEnabled) behaviour.SendMessageInternal("OnDisable");
                behaviour.SendMessageInternal("OnDestroy");
            }
            component.m_Destroyed = true;
        }
    }

    /// <summary>
    /// The engine's clock. Time passes only as the host runs frames, so a run is repeatable.
    /// </summary>
    public static class Time {

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Advance(float delta) {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }
    }
}
