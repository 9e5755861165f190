// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour); the engine is not in the repository. Follows the engine's rules: a destroyed
// object compares equal to null, components live on a GameObject, and MonoBehaviour messages are
// private methods found by name and called by EngineLoop in the engine's order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public class Object {

        internal bool m_Destroyed;
        private string m_Name = string.Empty;

        public string name {
            get { return m_Name; }
            set { m_Name = value ?? string.Empty; }
        }

        private static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if(aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) {
            if(other == null) return IsNull(this);
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name; }

        /// <summary>
        /// Destroyed at the end of the frame, as the engine does.
        /// </summary>
        public static void Destroy(Object obj) {
            if(!IsNull(obj)) EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) {
            if(!IsNull(obj)) EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
        }

        public static T FindObjectOfType<T>() where T : Object {
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(!go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if(found != null) return found;
            }
            return null;
        }
    }

    public class GameObject : Object {

        private readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            m_Components.Add(transform);
            EngineLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal IEnumerable<Component> Components { get { return m_Components; } }

        public void SetActive(bool value) {
            if(m_Active == value) return;
            m_Active = value;
            EngineLoop.ActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            m_Components.Add(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        internal void RemoveComponent(Component component) {
            m_Components.Remove(component);
        }

        public T GetComponent<T>() {
            foreach(Component c in m_Components) {
                if(!c.m_Destroyed && c is T) return (T)(object)c;
            }
            return default(T);
        }

        public static GameObject Find(string name) {
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }
    }

    public class Component : Object {

        public GameObject gameObject { get; private set; }

        public Transform transform { get { return gameObject.transform; } }

        internal void Attach(GameObject owner) {
            gameObject = owner;
            name = owner.name;
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component {

        private readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index) { return m_Children[index]; }

        public void SetParent(Transform newParent) {
            if(parent != null) parent.m_Children.Remove(this);
            parent = newParent;
            if(newParent != null) newParent.m_Children.Add(this);
        }
    }

    public class Behaviour : Component {

        private bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if(m_Enabled == value) return;
                m_Enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {

        internal bool m_Awoken;
        internal bool m_Started;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>
        /// Calls a message method if the script has one (any visibility, declared on its class or
        /// a base class), as the engine does.
        /// </summary>
        internal void SendMessageInternal(string message) {
            MethodInfo method = FindMessage(GetType(), message);
            if(method == null) return;
            try {
                method.Invoke(this, null);
            } catch(TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message) {
            Dictionary<string, MethodInfo> messages;
            if(!s_Messages.TryGetValue(type, out messages)) {
                messages = new Dictionary<string, MethodInfo>();
                s_Messages[type] = messages;
            }
            MethodInfo method;
            if(messages.TryGetValue(message, out method)) return method;
            for(Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if(method != null) break;
            }
            messages[message] = method;
            return method;
        }
    }

    public static class Debug {

        public static void Log(object message) { Console.Error.WriteLine(message); }

        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }
}
