// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject); the engine is not in the repository. It follows the engine's
// rules: a destroyed object compares equal to null, components live on a GameObject, Instantiate
// copies a hierarchy's serialized fields and points references inside it at the copies, and
// MonoBehaviour messages are methods found by name and called by EngineLoop in the engine's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public class Object {

        private static int s_NextInstanceId = 1;

        internal bool m_Destroyed;
        private readonly int m_InstanceId = s_NextInstanceId++;
        private string m_Name = string.Empty;

        public string name {
            get { var c = this as Component; return c != null && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : m_Name; }
            set {
                var c = this as Component;
                if(c != null && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value;
                else m_Name = value ?? string.Empty;
            }
        }

        public int GetInstanceID() { return m_InstanceId; }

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

        public override int GetHashCode() { return m_InstanceId; }

        /// <summary>
        /// The type appears by its short name here, as in "Cube (GameObject)", unlike Unity, which
        /// prints the full name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>
        /// Destroyed at the end of the frame, as the engine does.
        /// </summary>
        public static void Destroy(Object obj) {
            if(!IsNull(obj)) EngineLoop.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float delay) {
            if(!IsNull(obj)) EngineLoop.ScheduleDestroy(obj, delay);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if(go != null) SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object {
            foreach(T found in FindObjectsOfType<T>()) return found;
            return null;
        }

        /// <summary>
        /// Objects of active GameObjects, and loaded assets of that type.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object {
            var list = new List<T>();
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(!go.activeInHierarchy) continue;
                if(go is T) list.Add(go as T);
                foreach(Component c in go.Components) {
                    if(c is T && !c.m_Destroyed) list.Add(c as T);
                }
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object {
            return (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        internal Object MemberwiseCopy() { return (Object)MemberwiseClone(); }
    }

    public class GameObject : Object {

        private readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;
        internal SceneManagement.Scene m_Scene;

        public Transform transform { get; private set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, where setting a tag that is
        /// not defined in the project throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            m_Components.Add(transform);
            m_Scene = SceneManagement.SceneManager.SceneForNewObjects;
            EngineLoop.Register(this);
            foreach(Type type in components) {
                if(!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public GameObject gameObject { get { return this; } }

        public SceneManagement.Scene scene { get { return transform.root.gameObject.m_Scene; } }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal List<Component> Components { get { return m_Components; } }

        public void SetActive(bool value) {
            if(m_Active == value) return;
            bool wasActive = activeInHierarchy;
            m_Active = value;
            if(wasActive != activeInHierarchy) EngineLoop.HierarchyActiveChanged(this, !wasActive);
        }

        internal void SetActiveSilently(bool value) { m_Active = value; }

        public bool CompareTag(string value) { return tag == value; }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            foreach(RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach(Type requiredType in required.m_Types) {
                    if(GetComponent(requiredType) == null) AddComponent(requiredType);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        internal void AttachComponent(Component component) {
            component.Attach(this);
            m_Components.Add(component);
        }

        internal void RemoveComponent(Component component) {
            m_Components.Remove(component);
        }

        public Component GetComponent(Type type) {
            foreach(Component c in m_Components) {
                if(!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() {
            foreach(Component c in m_Components) {
                if(!c.m_Destroyed && c is T) return (T)(object)c;
            }
            return default(T);
        }

        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() {
            var list = new List<T>();
            foreach(Component c in m_Components) {
                if(!c.m_Destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>
        /// Depth first, this object first. This object is always searched; below it, inactive
        /// objects only with includeInactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list, true);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool root) {
            if(!root && !includeInactive && !go.activeSelf) return;
            list.AddRange(go.GetComponents<T>());
            for(int i = 0; i < go.transform.childCount; i++) CollectInChildren(go.transform.GetChild(i).gameObject, includeInactive, list, false);
        }

        public T GetComponentInParent<T>() {
            for(Transform t = transform; t != null; t = t.parent) {
                if(!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if(found != null) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name) {
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined just finds nothing here and gives null, unlike Unity, which
        /// throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) {
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go.activeInHierarchy && go.tag == tag) return go;
            }
            return null;
        }
    }

    public class Component : Object {

        public GameObject gameObject { get; private set; }

        public Transform transform { get { return gameObject.transform; } }

        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        internal void Attach(GameObject owner) {
            gameObject = owner;
        }

        public bool CompareTag(string value) { return gameObject.tag == value; }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component {

        [SerializeField] private bool m_Enabled = true;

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

        public Coroutine StartCoroutine(IEnumerator routine) {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) {
            if(routine != null) routine.m_Stopped = true;
        }

        /// <summary>
        /// If the script has no parameterless method of that name, nothing happens here, unlike
        /// Unity, which logs an error that the method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time) {
            StartCoroutine(InvokeLater(methodName, time));
        }

        private IEnumerator InvokeLater(string methodName, float time) {
            yield return new WaitForSeconds(time);
            SendMessageInternal(methodName, null);
        }

        /// <summary>
        /// Calls a message method if the script has one (any visibility, declared on its class or
        /// a base class), as the engine does. An exception is logged, and the loop goes on.
        /// </summary>
        internal void SendMessageInternal(string message, object argument) {
            MethodInfo method = FindMessage(GetType(), message, argument == null ? 0 : 1);
            if(method == null) return;
            try {
                object result = method.Invoke(this, argument == null ? null : new[] { argument });
                var routine = result as IEnumerator;
                if(routine != null) StartCoroutine(routine);
            } catch(TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>
        /// A method matches by name and parameter count alone, so a message sent with an argument
        /// reaches only a one-parameter method: a collision handler declared without its parameter
        /// is not called in this stub, unlike Unity, which calls it.
        /// </summary>
        private static MethodInfo FindMessage(Type type, string message, int argumentCount) {
            Dictionary<string, MethodInfo> messages;
            lock(s_Messages) {
                if(!s_Messages.TryGetValue(type, out messages)) {
                    messages = new Dictionary<string, MethodInfo>();
                    s_Messages[type] = messages;
                }
                string key = message + "/" + argumentCount;
                MethodInfo method;
                if(messages.TryGetValue(key, out method)) return method;
                for(Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    foreach(MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if(candidate.Name == message && candidate.GetParameters().Length == argumentCount) {
                            method = candidate;
                            break;
                        }
                    }
                    if(method != null) break;
                }
                messages[key] = method;
                return method;
            }
        }
    }

    public class ScriptableObject : Object {

        internal static readonly List<WeakReference<ScriptableObject>> s_Loaded = new List<WeakReference<ScriptableObject>>();

        public ScriptableObject() {
            lock(s_Loaded) s_Loaded.Add(new WeakReference<ScriptableObject>(this));
        }

        public static T CreateInstance<T>() where T : ScriptableObject {
            // No Awake or OnEnable runs on the new asset in this stub, unlike Unity, whose
            // CreateInstance calls both.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public static class Resources {

        /// <summary>
        /// Every loaded object of the type: those of the GameObjects and the assets (scriptable
        /// objects) in memory.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object {
            var list = new List<T>();
            lock(ScriptableObject.s_Loaded) {
                ScriptableObject.s_Loaded.RemoveAll(r => !r.TryGetTarget(out _));
                foreach(WeakReference<ScriptableObject> reference in ScriptableObject.s_Loaded) {
                    ScriptableObject asset;
                    if(reference.TryGetTarget(out asset) && asset is T && !asset.m_Destroyed) list.Add((T)(Object)asset);
                }
            }
            foreach(GameObject go in EngineLoop.GameObjects) {
                if(go is T) list.Add(go as T);
                foreach(Component c in go.Components) {
                    if(c is T && !c.m_Destroyed) list.Add(c as T);
                }
            }
            return list.ToArray();
        }
    }

    public static class Debug {

        /// <summary>
        /// These write to standard error only, unlike Unity, which writes to its Console window and
        /// log file.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }

        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    /// <summary>
    /// Instantiate: copies an object's serialized fields (public ones and [SerializeField] ones);
    /// for a GameObject or component, the whole hierarchy from its GameObject down, with references
    /// into that hierarchy pointed at the copies.
    /// </summary>
    internal static class Cloner {

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) {
            if(original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if(source == null) {
                // An asset such as a scriptable object is copied field by field here. The copy
                // keeps the original's instance ID and shares its lists and other reference
                // fields. Its constructor does not run, so Resources does not find it among the
                // loaded assets. Unity instead gives the copy a new ID and copies its serialized
                // data.
                Object copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject root = CloneHierarchy(source, map);
            root.name = source.name + "(Clone)";
            foreach(KeyValuePair<Object, Object> pair in map) {
                if(pair.Key is Component) CopyFields(pair.Key, pair.Value, map, typeof(Component));
            }

            Transform t = root.transform;
            if(position.HasValue) {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            } else {
                Vector3 p = source.transform.position;
                Quaternion r = source.transform.rotation;
                t.SetParent(parent, false);
                if(worldSpace) {
                    t.position = p;
                    t.rotation = r;
                }
            }
            EngineLoop.HierarchyCreated(root);
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.SetActiveSilently(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach(Component c in source.Components) {
                if(c is Transform || c.m_Destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachComponent(clone);
                map[c] = clone;
            }
            for(int i = 0; i < source.transform.childCount; i++) {
                GameObject child = CloneHierarchy(source.transform.GetChild(i).gameObject, map);
                child.transform.SetParent(copy.transform, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if(source.transform is RectTransform) CopyFields(source.transform, copy.transform, map, typeof(Transform));
            return copy;
        }

        private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>
        /// The fields the engine serializes: public or [SerializeField], not static, readonly or
        /// [NonSerialized].
        /// </summary>
        internal static List<FieldInfo> SerializedFields(Type type, Type stopAt) {
            List<FieldInfo> fields;
            lock(s_Fields) {
                if(s_Fields.TryGetValue(type, out fields)) return fields;
                fields = new List<FieldInfo>();
                for(Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType) {
                    foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if(f.IsInitOnly || f.IsNotSerialized) continue;
                        if(!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        fields.Add(f);
                    }
                }
                s_Fields[type] = fields;
                return fields;
            }
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type stopAt) {
            foreach(FieldInfo f in SerializedFields(source.GetType(), stopAt)) {
                object value;
                if(TryCopyValue(f.GetValue(source), f.FieldType, map, 0, out value)) f.SetValue(target, value);
            }
        }

        private static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object copy) {
            copy = value;
            if(value == null) return true;
            var obj = value as Object;
            if(obj != null) {
                Object mapped;
                if(map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            Type valueType = value.GetType();
            if(valueType.IsPrimitive || valueType.IsEnum || value is string) return true;
            if(depth > 8) return false;
            if(value is Array) {
                var array = (Array)value;
                var result = Array.CreateInstance(valueType.GetElementType(), array.Length);
                for(int i = 0; i < array.Length; i++) {
                    object element;
                    if(TryCopyValue(array.GetValue(i), valueType.GetElementType(), map, depth + 1, out element)) result.SetValue(element, i);
                }
                copy = result;
                return true;
            }
            if(valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(valueType);
                Type elementType = valueType.GetGenericArguments()[0];
                foreach(object item in (IList)value) {
                    object element;
                    list.Add(TryCopyValue(item, elementType, map, depth + 1, out element) ? element : null);
                }
                copy = list;
                return true;
            }
            if(valueType.IsValueType) {
                // The boxed value is already a copy; references inside it are pointed at copies.
                CopyFields(value, value, map, typeof(object));
                return true;
            }
            if(!valueType.IsDefined(typeof(SerializableAttribute), false)) return false;
            object clone = valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(valueType, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(valueType);
            CopyFields(value, clone, map, typeof(object));
            copy = clone;
            return true;
        }
    }
}
