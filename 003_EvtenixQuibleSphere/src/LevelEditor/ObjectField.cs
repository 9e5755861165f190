/*
 * Lets an inspector property refer to another object in the level, picked through the shared
 * select-object window. Init resolves the starting object by index and turns a type name into a
 * Type that limits what the window offers. A click subscribes to the window's selection event; the
 * chosen object's LevelEditorObject is stored, shown by name, passed on through OnValueChanged,
 * and marks the level dirty. The subscription lasts only for one selection, or until the field is
 * disabled.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class ObjectField : InspectorField
    {
        public delegate void ObjectEvent(LevelEditorObject value);
        public event ObjectEvent OnValueChanged = null;

        [SerializeField] private Button m_Button = null;
        [Space]
        [SerializeField] private TextMeshProUGUI m_PlaceholderText = null;
        [SerializeField] private TextMeshProUGUI m_Text = null;

        /// <summary>
        /// -1 stands for no object.
        /// </summary>
        public int Value
        {
            get { return m_Value != null ? m_Value.InstanceID : -1; }
        }

        private LevelEditorObject m_Value = null;
        private Type m_Type = null;

        private void Awake()
        {
            m_Button.onClick.AddListener(OnButtonClick);
        }

        public void Init(string label, int value, string type)
        {
            LabelText = label;

            // Any negative value leaves the field empty and shows the placeholder text.
            if (value >= 0)
            {
                // The incoming int is used as the key into LevelManager.Instance.Objects.
                m_Value = LevelManager.Instance.Objects[value];
                SetText(m_Value);
            }
            else
            {
                SetText(null);
            }

            Assembly assembly = Assembly.GetExecutingAssembly();

            // Type.GetType on the executing assembly needs the full name including namespace, and
            // returns null when nothing matches; m_Type then stays null.
            m_Type = assembly.GetType(type);

            if (m_Type == null)
            {
                Debug.LogError("Can't find type '" + type + "'!");
            }
        }

        public override void DoReset()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Unsubscribing here stops a disabled field from taking a selection that was meant for
        /// another field.
        /// </summary>
        private void OnDisable()
        {
            UI.SelectObjectWindow.OnSelectItem -= OnSetValue;
        }

        private void OnButtonClick()
        {
            UI.SelectObjectWindow.OnSelectItem += OnSetValue;
            // m_Type is passed to the window, presumably to filter its list, together with a
            // half-transparent black colour.
            UI.SelectObjectWindow.Show(m_Type, true, new Color(0, 0, 0, 0.5f));
        }

        private void OnSetValue(UnityEngine.Object obj)
        {
            // Remove this listener first to avoid other object fields receiving this same object.
            UI.SelectObjectWindow.OnSelectItem -= OnSetValue;

            // A null selection clears the field. A non-null one must be a MonoBehaviour, since it
            // is cast to one before its LevelEditorObject is fetched.
            LevelEditorObject value = obj != null ? ((MonoBehaviour)obj).GetComponent<LevelEditorObject>() : null;
            m_Value = value;
            OnValueChanged?.Invoke(value);
            SetText(value);

            LevelEditor.MarkAsDirty();
        }

        private void SetText(LevelEditorObject levelObject)
        {
            // Exactly one of the two texts is visible: the placeholder when empty, the object name
            // otherwise.
            m_PlaceholderText.gameObject.SetActive(levelObject == null);
            m_Text.gameObject.SetActive(levelObject != null);

            if (levelObject != null)
            {
                m_Text.text = levelObject.name;
            }
        }
    }
}
