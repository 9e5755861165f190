// Stand-in for the engine's scene management (the engine is not in the repository). The
// repository has no scene files: the host registers a builder per scene name, and loading a scene
// runs its builder. As in the engine, a load asked for during a frame happens at its end; a single
// load destroys the objects of the scenes loaded before, except those kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {

    /// <summary>
    /// Each loaded scene gets the next handle from 1 upward, and handle 0 means none. Objects
    /// created while a builder runs take that scene through SceneForNewObjects; otherwise they take
    /// the active scene, which is made as Untitled if none exists. A single load unloads every
    /// loaded scene's root objects, then runs the builder and passes the new scene's roots to
    /// EngineLoop.HierarchyCreated before raising sceneLoaded and activeSceneChanged. RegisterScene
    /// must come before any load of that name. Nothing loads until the frame loop calls
    /// RunPendingLoads, which repeats queued loads for at most eight rounds.
    /// </summary>
    public enum LoadSceneMode {
        Single = 0,
        Additive = 1,
    }

    public struct Scene : IEquatable<Scene> {
        internal readonly int m_Handle;
        internal readonly string m_Name;

        internal Scene(int handle, string name) {
            m_Handle = handle;
            m_Name = name;
        }

        public string name { get { return m_Name; } }

        public int handle { get { return m_Handle; } }

        public bool isLoaded { get { return SceneManager.IsLoaded(this); } }

        public bool IsValid() { return m_Handle != 0 && isLoaded; }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return m_Handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
    }

    public static class SceneManager {

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<Scene> s_Loaded = new List<Scene>();
        private static readonly List<KeyValuePair<string, LoadSceneMode>> s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();
        private static readonly List<AsyncOperation> s_PendingOperations = new List<AsyncOperation>();
        private static readonly Scene s_DontDestroyOnLoad = new Scene(-1, "DontDestroyOnLoad");
        private static int s_NextHandle = 1;
        private static Scene s_Active;
        private static Scene? s_Building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        #region Host

        /// <summary>
        /// Registers the builder of a scene: it creates the scene's objects when the scene loads.
        /// </summary>
        public static void RegisterScene(string name, Action builder) {
            s_Builders[name] = builder;
        }

        #endregion

        internal static Scene SceneForNewObjects {
            get {
                if(s_Building.HasValue) return s_Building.Value;
                if(s_Active.m_Handle == 0) s_Active = AddLoaded("Untitled");
                return s_Active;
            }
        }

        private static Scene AddLoaded(string name) {
            var scene = new Scene(s_NextHandle++, name);
            s_Loaded.Add(scene);
            return scene;
        }

        internal static bool IsLoaded(Scene scene) {
            return s_Loaded.Contains(scene) || scene == s_DontDestroyOnLoad;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root) {
            root.m_Scene = s_DontDestroyOnLoad;
        }

        public static Scene GetActiveScene() { return SceneForNewObjects; }

        public static Scene GetSceneByName(string name) {
            foreach(Scene scene in s_Loaded) {
                if(scene.name == name) return scene;
            }
            return default(Scene);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            if(!s_Builders.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_Pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            if(!s_Builders.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var operation = new AsyncOperation();
            // Progress sits at 0.9 from the start, and the load runs only at the end of a frame
            // with allowSceneActivation set; in Unity, progress climbs toward 0.9 over frames as
            // loading proceeds.
            operation.progress = 0.9f;
            operation.m_Complete = () => Load(sceneName, mode);
            s_PendingOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Loads asked for during the frame, run by the frame loop at its end. An asynchronous
        /// load waits for allowSceneActivation.
        /// </summary>
        internal static void RunPendingLoads() {
            // A load asked for while a scene loads (such as an additive scene its objects load on
            // Awake) happens in the same step.
            for(int guard = 0; s_Pending.Count > 0 && guard < 8; guard++) {
                var pending = new List<KeyValuePair<string, LoadSceneMode>>(s_Pending);
                s_Pending.Clear();
                foreach(var load in pending) Load(load.Key, load.Value);
            }
            foreach(AsyncOperation operation in s_PendingOperations.ToArray()) {
                if(!operation.allowSceneActivation) continue;
                s_PendingOperations.Remove(operation);
                operation.m_Complete();
                operation.Finish();
            }
        }

        private static void Load(string name, LoadSceneMode mode) {
            if(mode == LoadSceneMode.Single) {
                foreach(Scene loaded in s_Loaded.ToArray()) Unload(loaded);
            }
            Scene scene = AddLoaded(name);
            Scene previous = s_Active;
            if(mode == LoadSceneMode.Single || s_Active.m_Handle == 0) s_Active = scene;
            s_Building = scene;
            var roots = new List<GameObject>();
            try {
                EngineLoop.Building = true;
                s_Builders[name]();
            } finally {
                EngineLoop.Building = false;
                s_Building = null;
            }
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go.m_Scene == scene && go.transform.parent == null) roots.Add(go);
            }
            foreach(GameObject root in roots) EngineLoop.HierarchyCreated(root);
            if(mode == LoadSceneMode.Single) Time.LevelLoaded();
            if(sceneLoaded != null) sceneLoaded(scene, mode);
            if(activeSceneChanged != null && previous != s_Active) activeSceneChanged(previous, s_Active);
        }

        private static void Unload(Scene scene) {
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go.m_Scene == scene && go.transform.parent == null && go) EngineLoop.DestroyNow(go);
            }
            s_Loaded.Remove(scene);
            if(s_Active == scene) s_Active = default(Scene);
        }

        internal static void Reset() {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_PendingOperations.Clear();
            s_Active = default(Scene);
        }
    }
}
