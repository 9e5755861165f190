using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host.Game {

    /// <summary>
    /// What a scene file would hold: objects with components and the references between them.
    /// The host builds them in code.
    /// </summary>
    public static class Wiring {

        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// The UI types a scene holds as objects of their own under the component that uses them.
        /// </summary>
        private static readonly Type[] UITypes = {
            typeof(TextMeshProUGUI), typeof(TMP_InputField), typeof(TMP_Dropdown), typeof(Text), typeof(Image), typeof(RawImage),
            typeof(Button), typeof(Toggle), typeof(Slider), typeof(Selectable), typeof(CanvasGroup), typeof(RectTransform),
        };

        /// <summary>The level editor's own UI components (its windows, inspector and fields).</summary>
        private static readonly Type[] EditorUITypes = {
            typeof(Evtenix.QuibleSphere.LevelEditor.LevelEditorWindow), typeof(Evtenix.QuibleSphere.LevelEditor.InspectorField),
            typeof(Evtenix.QuibleSphere.LevelEditor.LevelEditorItemBox), typeof(Evtenix.QuibleSphere.LevelEditor.LevelEditorItemButton),
            typeof(Evtenix.QuibleSphere.LevelEditor.LevelEditorInspector),
        };

        private static Assembly GameAssembly { get { return typeof(Evtenix.QuibleSphere.GameProgress).Assembly; } }

        public static GameObject Object(string name, Transform parent = null, bool ui = false) {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if(parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component {
            bool ui = typeof(UIBehaviour).IsAssignableFrom(typeof(T)) || typeof(T).Namespace != null && typeof(T).Namespace.Contains(".UI");
            return Object(name, parent, ui).AddComponent<T>();
        }

        public static FieldInfo Field(Type type, string name) {
            for(Type t = type; t != null; t = t.BaseType) {
                FieldInfo f = t.GetField(name, Fields);
                if(f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// Sets a serialized field, as the scene would.
        /// </summary>
        public static T Set<T>(T target, string field, object value) {
            Field(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static object Get(object target, string field) {
            return Field(target.GetType(), field).GetValue(target);
        }

        /// <summary>A scene reference by name.</summary>
        public static SceneObject Scene(string name) {
            return Set(new SceneObject(), "m_SceneName", name);
        }

        /// <summary>
        /// Fills a component's unset UI references (and templates of the game's own UI components)
        /// with new child objects of the field's type, named after the field.
        /// </summary>
        public static T AutoWire<T>(T component) where T : Component {
            return AutoWire(component, component.transform);
        }

        /// <summary>The same, with the new objects under the given parent; only the named fields, if any are named.</summary>
        public static T AutoWire<T>(T component, Transform parent, params string[] only) where T : Component {
            for(Type t = component.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType) {
                foreach(FieldInfo f in t.GetFields(Fields)) {
                    if(!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if(only.Length > 0 && Array.IndexOf(only, f.Name) < 0) continue;
                    object current = f.GetValue(component);
                    if(current is UnityEngine.Object && (UnityEngine.Object)current != null) continue;
                    if(current != null && !(current is UnityEngine.Object)) continue;
                    bool gameUI = f.FieldType.Assembly == GameAssembly && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType)
                        && (f.FieldType.Namespace != null && f.FieldType.Namespace.Contains(".UI") || Array.Exists(EditorUITypes, e => e.IsAssignableFrom(f.FieldType)));
                    if(Array.IndexOf(UITypes, f.FieldType) < 0 && !gameUI && !IsHertzUI(f.FieldType) && f.FieldType != typeof(GameObject)) continue;
                    GameObject child = Object(ChildName(f.Name), parent, true);
                    if(f.FieldType == typeof(GameObject)) {
                        f.SetValue(component, child);
                        continue;
                    }
                    Component value;
                    if(f.FieldType == typeof(RectTransform)) value = child.transform;
                    else if(f.FieldType == typeof(Selectable)) value = child.AddComponent<Button>();
                    else value = child.AddComponent(f.FieldType);
                    // A button shows its label in a text below it.
                    if(value is Button) Object("Text", child.transform, true).AddComponent<TextMeshProUGUI>();
                    if(value.GetType().Assembly == GameAssembly) AutoWire(value);
                    f.SetValue(component, value);
                }
            }
            return component;
        }

        private static bool IsHertzUI(Type type) {
            return type.Namespace == "Evtenix.HertzLib.UI";
        }

        /// <summary>"m_PlayButton" is named "PlayButton".</summary>
        public static string ChildName(string field) {
            return field.StartsWith("m_", StringComparison.Ordinal) ? field.Substring(2) : char.ToUpperInvariant(field[0]) + field.Substring(1);
        }

        /// <summary>
        /// A data file that ships with the game, as the engine loads a text asset.
        /// </summary>
        public static TextAsset Text(string relativePath) {
            var asset = new TextAsset(File.ReadAllText(Path.Combine(DataFolder, relativePath)));
            asset.name = Path.GetFileNameWithoutExtension(relativePath);
            return asset;
        }

        public static string DataFolder { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }

        /// <summary>
        /// A scriptable object read from its data file.
        /// </summary>
        public static T Asset<T>(string relativePath) where T : ScriptableObject {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = Path.GetFileNameWithoutExtension(relativePath);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, relativePath)), asset);
            return asset;
        }
    }
}
