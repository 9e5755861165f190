/*
 * Keeps a set of named variables for one game object in six typed groups (float, Vector3, color,
 * object ID, toggle, string) plus named button actions, and raises a typed event whenever a value
 * is written. Each group offers a single write by name, a bulk write that matches incoming entries
 * to fields by name, a staged list that is only written by the matching Apply call, and a read by
 * name that logs a warning and returns a fallback on a miss. Awake copies the starting values into
 * per-name default tables, which ResetValues writes back later. Object variables store integer
 * IDs, which are turned into LevelEditorObject instances through LevelManager.Instance.Objects
 * whenever they are read or announced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.LevelEditor;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// Every lookup is a linear scan of a field array by exact, case-sensitive name, so a get or
    /// set costs time in proportion to the group size. Names must be unique within a group, because
    /// Awake throws on a repeated name.
    /// </summary>
    public class ObjectVariables : MonoBehaviour
    {
        /// <summary>
        /// These flags are only exposed through the Hide properties; nothing in this class acts on
        /// them.
        /// </summary>
        [SerializeField] private bool m_HidePosition;
        [SerializeField] private bool m_HideRotation;
        [SerializeField] private bool m_HideScale;

        /// <summary>
        /// The serialized arrays hold the live values. They start empty rather than null, so every
        /// loop below runs zero times on an unconfigured component. The elements are structs, so
        /// the code writes through the array index (m_FloatFields[i].Value = ...), which changes
        /// the stored element; copying an element into a local and setting it there would leave the
        /// array unchanged.
        /// </summary>
        [SerializeField] private FloatField[] m_FloatFields = new FloatField[0];
        [SerializeField] private Vector3Field[] m_Vector3Fields = new Vector3Field[0];
        [SerializeField] private ObjectField[] m_ObjectFields = new ObjectField[0];
        [SerializeField] private ColorField[] m_ColorFields = new ColorField[0];
        [SerializeField] private ToggleField[] m_ToggleFields = new ToggleField[0];
        [SerializeField] private StringField[] m_StringFields = new StringField[0];
        [SerializeField] private ButtonField[] m_ButtonFields = new ButtonField[0];

        /// <summary>
        /// Staged data for the Apply methods. Each SetXTemp call replaces one of these with the
        /// caller's list reference, not a copy, so edits the caller makes to that list before Apply
        /// are picked up. Until a list is set it is empty and its Apply does nothing.
        /// </summary>
        private List<FloatData> m_TempFloatData = new List<FloatData>();
        private List<Vector3Data> m_TempVector3Data = new List<Vector3Data>();
        private List<ColorData> m_TempColorData = new List<ColorData>();
        private List<ObjectReferenceData> m_TempObjectData = new List<ObjectReferenceData>();
        private List<ToggleData> m_TempToggleData = new List<ToggleData>();
        private List<StringData> m_TempStringData = new List<StringData>();

        /// <summary>
        /// Starting value of each field, keyed by field name. These tables are filled once in Awake
        /// and read by ResetValues. Object defaults are stored as IDs, not as resolved objects.
        /// </summary>
        private Dictionary<string, float> m_DefaultFloats = new Dictionary<string, float>();
        private Dictionary<string, Vector3> m_DefaultVector3 = new Dictionary<string, Vector3>();
        private Dictionary<string, Color> m_DefaultColors = new Dictionary<string, Color>();
        private Dictionary<string, int> m_DefaultObjects = new Dictionary<string, int>();
        private Dictionary<string, bool> m_DefaultToggles = new Dictionary<string, bool>();
        private Dictionary<string, string> m_DefaultStrings = new Dictionary<string, string>();

        public bool HidePosition { get { return m_HidePosition; } }
        public bool HideRotation { get { return m_HideRotation; } }
        public bool HideScale { get { return m_HideScale; } }

        /// <summary>
        /// The setters swap the whole array without raising events or refreshing the default
        /// tables. ResetValues then looks up the new fields' names in the tables built at Awake and
        /// throws KeyNotFoundException for any name that was not present then.
        /// </summary>
        public FloatField[] FloatFields { get { return m_FloatFields; } set { m_FloatFields = value; } }
        public Vector3Field[] Vector3Fields { get { return m_Vector3Fields; } set { m_Vector3Fields = value; } }
        public ObjectField[] ObjectFields { get { return m_ObjectFields; } set { m_ObjectFields = value; } }
        public ColorField[] ColorFields { get { return m_ColorFields; } set { m_ColorFields = value; } }
        public ToggleField[] ToggleFields { get { return m_ToggleFields; } set { m_ToggleFields = value; } }
        public StringField[] StringFields { get { return m_StringFields; } set { m_StringFields = value; } }
        public ButtonField[] ButtonFields { get { return m_ButtonFields; } set { m_ButtonFields = value; } }

        /// <summary>
        /// Each event passes the field name and its new value. It fires once for each field
        /// actually written, never for a name that matches no field. Because of ?.Invoke, a write
        /// with no subscribers is just an assignment.
        /// </summary>
        public event FloatEvent OnFloatChanged;
        public event Vector3Event OnVector3Changed;
        public event ColorEvent OnColorChanged;
        public event ObjectEvent OnObjectChanged;
        public event ToggleEvent OnToggleChanged;
        public event StringEvent OnStringChanged;

        /// <summary>
        /// Defaults are whatever the arrays hold when Awake runs. Dictionary.Add throws
        /// ArgumentException when two fields in one group share a name and ArgumentNullException
        /// for a null name, so a misconfigured group fails here instead of during a later reset.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < m_FloatFields.Length; i++)
            {
                m_DefaultFloats.Add(m_FloatFields[i].Name, m_FloatFields[i].Value);
            }

            for (int i = 0; i < m_Vector3Fields.Length; i++)
            {
                m_DefaultVector3.Add(m_Vector3Fields[i].Name, m_Vector3Fields[i].Value);
            }

            for (int i = 0; i < m_ColorFields.Length; i++)
            {
                m_DefaultColors.Add(m_ColorFields[i].Name, m_ColorFields[i].Value);
            }

            for (int i = 0; i < m_ObjectFields.Length; i++)
            {
                m_DefaultObjects.Add(m_ObjectFields[i].Name, m_ObjectFields[i].Value);
            }

            for (int i = 0; i < m_ToggleFields.Length; i++)
            {
                m_DefaultToggles.Add(m_ToggleFields[i].Name, m_ToggleFields[i].Value);
            }

            for (int i = 0; i < m_StringFields.Length; i++)
            {
                m_DefaultStrings.Add(m_StringFields[i].Name, m_StringFields[i].Value);
            }
        }

        /// <summary>
        /// Writes the first float field whose name matches, then stops. An unknown name changes
        /// nothing and raises no event. No range check or WholeNumbers rounding is applied here.
        /// </summary>
        public void SetFloat(string name, float value)
        {
            for (int i = 0; i < m_FloatFields.Length; i++)
            {
                if (m_FloatFields[i].Name.Equals(name))
                {
                    m_FloatFields[i].Value = value;
                    OnFloatChanged?.Invoke(name, value);
                    break;
                }
            }
        }

        /// <summary>
        /// Only stores the list for ApplyFloats; no field is touched and no event fires until
        /// Apply.
        /// </summary>
        public void SetFloatsTemp(List<FloatData> floats)
        {
            m_TempFloatData = floats;
        }

        /// <summary>
        /// Wraps each FloatField in a FloatData and sends it through the list overload, so the same
        /// name matching and per-match events apply. A null array throws NullReferenceException at
        /// fields.Length.
        /// </summary>
        public void SetFloats(FloatField[] fields)
        {
            List<FloatData> floats = new List<FloatData>();

            for (int i = 0; i < fields.Length; i++)
            {
                floats.Add(new FloatData(fields[i]));
            }

            SetFloats(floats);
        }

        /// <summary>
        /// For each incoming entry, scans all fields and writes every field with that name, raising
        /// an event each time. Entries with no matching field are ignored, and fields not named in
        /// the list keep their values. If the list names a field twice, both writes happen in list
        /// order and the later one remains: ("Speed", 2) then ("Speed", 5) leaves Speed at 5 after
        /// two OnFloatChanged calls.
        /// </summary>
        public void SetFloats(List<FloatData> floats)
        {
            for (int d = 0; d < floats.Count; d++)
            {
                for (int i = 0; i < m_FloatFields.Length; i++)
                {
                    if (floats[d].Name.Equals(m_FloatFields[i].Name))
                    {
                        m_FloatFields[i].Value = floats[d].Value;
                        OnFloatChanged?.Invoke(m_FloatFields[i].Name, m_FloatFields[i].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0.0f with a warning when no field matches, so the return value alone cannot tell
        /// a missing field from a real zero.
        /// </summary>
        public float GetFloat(string name)
        {
            for (int i = 0; i < m_FloatFields.Length; i++)
            {
                if (m_FloatFields[i].Name.Equals(name))
                {
                    return m_FloatFields[i].Value;
                }
            }

            Debug.LogWarning("No float field with the name '" + name + "'!");

            return 0.0f;
        }

        /// <summary>
        /// Applies the staged list again on every call; the list is not cleared, so repeated calls
        /// raise the same events again.
        /// </summary>
        public void ApplyFloats()
        {
            SetFloats(m_TempFloatData);
        }

        /// <summary>
        /// Same rule as SetFloat: only the first matching field is written.
        /// </summary>
        public void SetVector3(string name, Vector3 value)
        {
            for (int i = 0; i < m_Vector3Fields.Length; i++)
            {
                if (m_Vector3Fields[i].Name.Equals(name))
                {
                    m_Vector3Fields[i].Value = value;
                    OnVector3Changed?.Invoke(name, value);
                    break;
                }
            }
        }

        public void SetVector3Temp(List<Vector3Data> vector3s)
        { 
            m_TempVector3Data = vector3s;
        }

        /// <summary>
        /// Unlike the other array overloads, this one takes Vector3Data rather than Vector3Field.
        /// It copies each entry's Name and Value into a new Vector3Data before delegating to the
        /// list overload.
        /// </summary>
        public void SetVector3s(Vector3Data[] fields)
        {
            List<Vector3Data> vector3s = new List<Vector3Data>();

            for (int i = 0; i < fields.Length; i++)
            {
                vector3s.Add(new Vector3Data(fields[i].Name, fields[i].Value));
            }

            SetVector3s(vector3s);
        }

        /// <summary>
        /// Uses the same matching as SetFloats: every matching field is written for each entry, and
        /// a later duplicate entry wins.
        /// </summary>
        public void SetVector3s(List<Vector3Data> vector3s)
        {
            for (int d = 0; d < vector3s.Count; d++)
            {
                for (int i = 0; i < m_Vector3Fields.Length; i++)
                {
                    if (vector3s[d].Name.Equals(m_Vector3Fields[i].Name))
                    {
                        m_Vector3Fields[i].Value = vector3s[d].Value;
                        OnVector3Changed?.Invoke(m_Vector3Fields[i].Name, m_Vector3Fields[i].Value);
                    }
                }
            }
        }

        /// <summary>
        /// On a miss, falls back to Vector3.zero after a warning.
        /// </summary>
        public Vector3 GetVector3(string name)
        {
            for (int i = 0; i < m_Vector3Fields.Length; i++)
            {
                if (m_Vector3Fields[i].Name.Equals(name))
                {
                    return m_Vector3Fields[i].Value;
                }
            }

            Debug.LogWarning("No Vector3 field with the name '" + name + "'!");

            return Vector3.zero;
        }

        /// <summary>
        /// Applies the staged Vector3 list set by SetVector3Temp.
        /// </summary>
        public void ApplyVector3()
        {
            SetVector3s(m_TempVector3Data);
        }

        /// <summary>
        /// There is no break, so every color field with this name is written and each one raises
        /// OnColorChanged. With unique names, which Awake requires, that is at most one field.
        /// </summary>
        public void SetColor(string name, Color value)
        {
            for (int i = 0; i < m_ColorFields.Length; i++)
            {
                if (m_ColorFields[i].Name.Equals(name))
                {
                    m_ColorFields[i].Value = value;
                    OnColorChanged?.Invoke(name, value);
                }
            }
        }

        public void SetColorsTemp(List<ColorData> colors)
        {
            m_TempColorData = colors;
        }

        public void SetColors(ColorField[] fields)
        {
            List<ColorData> colors = new List<ColorData>();

            for (int i = 0; i < fields.Length; i++)
            {
                colors.Add(new ColorData(fields[i]));
            }

            SetColors(colors);
        }

        public void SetColors(List<ColorData> colors)
        {
            for (int d = 0; d < colors.Count; d++)
            {
                for (int i = 0; i < m_ColorFields.Length; i++)
                {
                    if (colors[d].Name.Equals(m_ColorFields[i].Name))
                    {
                        m_ColorFields[i].Value = colors[d].Color;
                        // The event reports the incoming entry's name and Color, which equal the
                        // stored field's values after the write.
                        OnColorChanged?.Invoke(colors[d].Name, colors[d].Color);
                    }
                }
            }
        }

        /// <summary>
        /// On a miss, returns Color.white rather than transparent black.
        /// </summary>
        public Color GetColor(string name)
        {
            for (int i = 0; i < m_ColorFields.Length; i++)
            {
                if (m_ColorFields[i].Name.Equals(name))
                {
                    return m_ColorFields[i].Value;
                }
            }

            Debug.LogWarning("No color field with the name '" + name + "'!");

            return Color.white;
        }

        public void ApplyColors()
        {
            SetColors(m_TempColorData);
        }

        /// <summary>
        /// Stores the raw object ID. Listeners get the resolved object through InvokeObjectChanged,
        /// or null if the ID has no entry in LevelManager.Instance.Objects at that moment.
        /// </summary>
        public void SetObject(string name, int value)
        {
            for (int i = 0; i < m_ObjectFields.Length; i++)
            {
                if (m_ObjectFields[i].Name.Equals(name))
                {
                    m_ObjectFields[i].Value = value;
                    InvokeObjectChanged(m_ObjectFields[i].Name, m_ObjectFields[i].Value);
                }
            }
        }

        public void SetObjectsTemp(List<ObjectReferenceData> data)
        {
            m_TempObjectData = data;
        }

        /// <summary>
        /// Converts each ObjectField to ObjectReferenceData so the list overload's name matching,
        /// including its rename, applies.
        /// </summary>
        public void SetObjects(ObjectField[] fields)
        {
            List<ObjectReferenceData> objects = new List<ObjectReferenceData>();

            for (int i = 0; i < fields.Length; i++)
            {
                objects.Add(new ObjectReferenceData(fields[i]));
            }

            SetObjects(objects);
        }

        public void SetObjects(List<ObjectReferenceData> data)
        {
            for (int d = 0; d < data.Count; d++)
            {
                for (int i = 0; i < m_ObjectFields.Length; i++)
                {
                    string dataName = data[d].Name;

                    // A data entry named "Target Door" is matched as "Target", so it writes a
                    // field named "Target". A field actually named "Target Door" cannot be written
                    // through this method. The rename is computed again for each field in the
                    // inner loop, with the same result every time.
                    if (dataName.Equals("Target Door"))
                    {
                        dataName = "Target";
                    }

                    if (dataName.Equals(m_ObjectFields[i].Name))
                    {
                        // The incoming ObjectID is stored as is; it is only resolved to an object
                        // for the event.
                        m_ObjectFields[i].Value = data[d].ObjectID;
                        InvokeObjectChanged(m_ObjectFields[i].Name, m_ObjectFields[i].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the stored ID through LevelManager.Instance.Objects on every call, so the
        /// result follows the manager's current table. Returns null both when no field has this
        /// name (with a warning) and when the ID has no entry (with no warning).
        /// </summary>
        public LevelEditorObject GetObject(string name)
        {
            for (int i = 0; i < m_ObjectFields.Length; i++)
            {
                if (m_ObjectFields[i].Name.Equals(name))
                {
                    return LevelManager.Instance.Objects.TryGetValue(m_ObjectFields[i].Value, out LevelEditorObject ob) ? ob : null;
                }
            }

            Debug.LogWarning("No object field with the name '" + name + "'!");

            return null;
        }

        public void ApplyObjects()
        {
            SetObjects(m_TempObjectData);
        }

        /// <summary>
        /// Like SetColor, there is no break: every toggle field with this name is written and
        /// raises an event.
        /// </summary>
        public void SetToggle(string name, bool value)
        {
            for (int i = 0; i < m_ToggleFields.Length; i++)
            {
                if (m_ToggleFields[i].Name.Equals(name))
                {
                    m_ToggleFields[i].Value = value;
                    OnToggleChanged?.Invoke(name, value);
                }
            }
        }

        public void SetTogglesTemp(List<ToggleData> data)
        {
            m_TempToggleData = data;
        }

        public void SetToggles(ToggleField[] fields)
        {
            List<ToggleData> toggles = new List<ToggleData>();

            for (int i = 0; i < fields.Length; i++)
            {
                toggles.Add(new ToggleData(fields[i]));
            }

            SetToggles(toggles);
        }

        /// <summary>
        /// Uses the same per-entry matching as the other bulk setters; a later duplicate entry
        /// wins.
        /// </summary>
        public void SetToggles(List<ToggleData> toggles)
        {
            for (int d = 0; d < toggles.Count; d++)
            {
                for (int i = 0; i < m_ToggleFields.Length; i++)
                {
                    if (toggles[d].Name.Equals(m_ToggleFields[i].Name))
                    {
                        m_ToggleFields[i].Value = toggles[d].Value;
                        OnToggleChanged?.Invoke(toggles[d].Name, toggles[d].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false with a warning on a miss, which cannot be told apart from a real false.
        /// </summary>
        public bool GetToggle(string name)
        {
            for (int i = 0; i < m_ToggleFields.Length; i++)
            {
                if (m_ToggleFields[i].Name.Equals(name))
                {
                    return m_ToggleFields[i].Value;
                }
            }

            Debug.LogWarning("No toggle field with the name '" + name + "'!");

            return false;
        }

        public void ApplyToggles()
        {
            SetToggles(m_TempToggleData);
        }

        /// <summary>
        /// No break here either. A null value is stored and announced as is.
        /// </summary>
        public void SetString(string name, string value)
        {
            for (int i = 0; i < m_StringFields.Length; i++)
            {
                if (m_StringFields[i].Name.Equals(name))
                {
                    m_StringFields[i].Value = value;
                    OnStringChanged?.Invoke(name, value);
                }
            }
        }

        public void SetStringsTemp(List<StringData> data)
        {
            m_TempStringData = data;
        }

        public void SetStrings(StringField[] fields)
        {
            List<StringData> strings = new List<StringData>();

            for (int i = 0; i < fields.Length; i++)
            {
                strings.Add(new StringData(fields[i]));
            }

            SetStrings(strings);
        }

        /// <summary>
        /// Entry values are copied into the fields by name; a null string value is stored without a
        /// check.
        /// </summary>
        public void SetStrings(List<StringData> strings)
        {
            for (int d = 0; d < strings.Count; d++)
            {
                for (int i = 0; i < m_StringFields.Length; i++)
                {
                    if (strings[d].Name.Equals(m_StringFields[i].Name))
                    {
                        m_StringFields[i].Value = strings[d].Value;
                        OnStringChanged?.Invoke(strings[d].Name, strings[d].Value);
                    }
                }
            }
        }

        /// <summary>
        /// On a miss, returns an empty string after a warning rather than null.
        /// </summary>
        public string GetString(string name)
        {
            for (int i = 0; i < m_StringFields.Length; i++)
            {
                if (m_StringFields[i].Name.Equals(name))
                {
                    return m_StringFields[i].Value;
                }
            }

            Debug.LogWarning("No string field with the name '" + name + "'!");

            return "";
        }

        public void ApplyStrings()
        {
            SetStrings(m_TempStringData);
        }

        /// <summary>
        /// Applies the staged groups in a fixed order: colors, Vector3s, floats, objects, strings,
        /// toggles. A listener that reads another group during one of these events sees the groups
        /// later in the order still holding their previous values.
        /// </summary>
        public void ApplyAll()
        {
            ApplyColors();
            ApplyVector3();
            ApplyFloats();
            ApplyObjects();
            ApplyStrings();
            ApplyToggles();
        }

        /// <summary>
        /// Writes every field back to its Awake default and raises an event for each one, whether
        /// or not the value changed. Groups are reset in the order floats, Vector3s, colors,
        /// objects, toggles, strings, which differs from ApplyAll. Staged lists are left untouched,
        /// so a later Apply writes them again.
        /// </summary>
        public void ResetValues()
        {
            for (int i = 0; i < m_FloatFields.Length; i++)
            {
                m_FloatFields[i].Value = m_DefaultFloats[m_FloatFields[i].Name];
                OnFloatChanged?.Invoke(m_FloatFields[i].Name, m_FloatFields[i].Value);
            }
            for (int i = 0; i < m_Vector3Fields.Length; i++)
            {
                m_Vector3Fields[i].Value = m_DefaultVector3[m_Vector3Fields[i].Name];
                OnVector3Changed?.Invoke(m_Vector3Fields[i].Name, m_Vector3Fields[i].Value);
            }
            for (int i = 0; i < m_ColorFields.Length; i++)
            {
                m_ColorFields[i].Value = m_DefaultColors[m_ColorFields[i].Name];
                OnColorChanged?.Invoke(m_ColorFields[i].Name, m_ColorFields[i].Value);
            }
            for (int i = 0; i < m_ObjectFields.Length; i++)
            {
                m_ObjectFields[i].Value = m_DefaultObjects[m_ObjectFields[i].Name];
                InvokeObjectChanged(m_ObjectFields[i].Name, m_ObjectFields[i].Value);
            }
            for (int i = 0; i < m_ToggleFields.Length; i++)
            {
                m_ToggleFields[i].Value = m_DefaultToggles[m_ToggleFields[i].Name];
                OnToggleChanged?.Invoke(m_ToggleFields[i].Name, m_ToggleFields[i].Value);
            }
            for (int i = 0; i < m_StringFields.Length; i++)
            {
                m_StringFields[i].Value = m_DefaultStrings[m_StringFields[i].Name];
                OnStringChanged?.Invoke(m_StringFields[i].Name, m_StringFields[i].Value);
            }
        }

        /// <summary>
        /// The lookup runs even when nothing is subscribed. An ID with no entry gives listeners
        /// null rather than throwing.
        /// </summary>
        private void InvokeObjectChanged(string name, int value)
        {
            bool found = LevelManager.Instance.Objects.TryGetValue(value, out LevelEditorObject ob);
            OnObjectChanged?.Invoke(name, found ? ob : null);
        }
        
        /// <summary>
        /// Name and WholeNumbers can only be set through serialization; code can change only Value.
        /// Equality and the hash cover all three members, so two fields with the same name but
        /// different values are not equal.
        /// </summary>
        [Serializable]
        public struct FloatField : IEquatable<FloatField>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private float m_Value;
            [SerializeField]
            private bool m_WholeNumbers;

            public string Name { get { return m_Name; } }
            public float Value { get { return m_Value; } set { m_Value = value; } }
            public bool WholeNumbers { get { return m_WholeNumbers; } }

            public override bool Equals(object obj)
            {
                if (obj is FloatField)
                {
                    return Equals((FloatField)obj);
                }

                return false;
            }

            public bool Equals(FloatField other)
            {
                // Uses float ==, so a field holding NaN never compares equal, not even to itself.
                return m_Value == other.m_Value && m_WholeNumbers == other.m_WholeNumbers && m_Name == other.m_Name;
            }

            public override int GetHashCode()
            {
                // Folds each member's hash in by multiplying and adding a fixed factor; int
                // overflow wraps in the default unchecked context. The members match those in
                // Equals, so equal fields share a hash.
                int hashCode = -931946846;
                hashCode = hashCode * -1521134295 + m_Value.GetHashCode();
                hashCode = hashCode * -1521134295 + m_WholeNumbers.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                return hashCode;
            }
        }

        [Serializable]
        public struct Vector3Field : IEquatable<Vector3Field>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private Vector3 m_Value;
            
            public string Name { get { return m_Name; } }
            public Vector3 Value { get { return m_Value; } set { m_Value = value; } }

            public override bool Equals(object obj)
            {
                if (obj is Vector3Field)
                {
                    return Equals((Vector3Field)obj);
                }

                return false;
            }

            public bool Equals(Vector3Field other)
            {
                // Vector3.Equals compares the components exactly, unlike Unity's Vector3 ==, which
                // allows tiny differences.
                return m_Value.Equals(other.m_Value) && m_Name == other.m_Name;
            }

            public override int GetHashCode()
            {
                int hashCode = 139866432;
                hashCode = hashCode * -1521134295 + m_Value.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                return hashCode;
            }
        }

        /// <summary>
        /// Value is an ID looked up in LevelManager.Instance.Objects, not an object reference.
        /// TypeName takes part in equality and hashing but is not read anywhere else in this class.
        /// </summary>
        [Serializable]
        public struct ObjectField : IEquatable<ObjectField>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private int m_Value;
            [SerializeField]
            private string m_TypeName;
            
            public string Name { get { return m_Name; } }
            public int Value { get { return m_Value; } set { m_Value = value; } }
            public string TypeName { get { return m_TypeName; } }

            public override bool Equals(object obj)
            {
                if (obj is ObjectField)
                {
                    return Equals((ObjectField)obj);
                }

                return false;
            }

            public bool Equals(ObjectField other)
            {
                return m_Value == other.m_Value && m_Name == other.m_Name && m_TypeName == other.m_TypeName;
            }

            public override int GetHashCode()
            {
                int hashCode = -1819206354;
                hashCode = hashCode * -1521134295 + m_Value.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_TypeName);
                return hashCode;
            }
        }

        /// <summary>
        /// Equality compares the color exactly through Color.Equals, together with the name.
        /// </summary>
        [Serializable]
        public struct ColorField : IEquatable<ColorField>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private Color m_Value;

            public string Name { get { return m_Name; } }
            public Color Value { get { return m_Value; } set { m_Value = value; } }

            public override bool Equals(object obj)
            {
                if (obj is ColorField)
                {
                    return Equals((ColorField)obj);
                }

                return false;
            }

            public bool Equals(ColorField other)
            {
                return m_Value.Equals(other.m_Value) && m_Name == other.m_Name;
            }

            public override int GetHashCode()
            {
                int hashCode = 139866432;
                hashCode = hashCode * -1521134295 + m_Value.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                return hashCode;
            }
        }

        /// <summary>
        /// Equality and the hash cover both the name and the bool value.
        /// </summary>
        [Serializable]
        public struct ToggleField : IEquatable<ToggleField>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private bool m_Value;

            public string Name { get { return m_Name; } }
            public bool Value { get { return m_Value; } set { m_Value = value; } }

            public override bool Equals(object obj)
            {
                if (obj is ToggleField)
                {
                    return Equals((ToggleField)obj);
                }

                return false;
            }

            public bool Equals(ToggleField other)
            {
                return m_Value == other.m_Value && m_Name == other.m_Name;
            }

            public override int GetHashCode()
            {
                int hashCode = 139866432;
                hashCode = hashCode * -1521134295 + m_Value.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                return hashCode;
            }
        }

        /// <summary>
        /// String == compares content ordinally. Null values compare equal to each other, and
        /// EqualityComparer&lt;string&gt;.Default hashes null without throwing.
        /// </summary>
        [Serializable]
        public struct StringField : IEquatable<StringField>
        {
            [SerializeField]
            private string m_Name;
            [SerializeField]
            private string m_Value;

            public string Name { get { return m_Name; } }
            public string Value { get { return m_Value; } set { m_Value = value; } }

            public override bool Equals(object obj)
            {
                if (obj is StringField)
                {
                    return Equals((StringField)obj);
                }

                return false;
            }

            public bool Equals(StringField other)
            {
                return m_Value == other.m_Value && m_Name == other.m_Name;
            }

            public override int GetHashCode()
            {
                int hashCode = 139866432;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Value);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
                return hashCode;
            }
        }

        /// <summary>
        /// A class rather than a struct, and not IEquatable. It holds no value, only a list of
        /// click listeners. Button fields have no defaults, events or Get/Set methods in this
        /// class.
        /// </summary>
        [Serializable]
        public class ButtonField
        {
            [SerializeField]
            private string m_Name;
            /// <summary>
            /// Created with the field, so OnClick is not null for a ButtonField constructed in
            /// code.
            /// </summary>
            [SerializeField]
            private Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();

            public string Name { get { return m_Name; } }
            public Button.ButtonClickedEvent OnClick { get { return m_OnClick; } }
        }

        /// <summary>
        /// Every listener receives the field name first, then the new value; ObjectEvent receives
        /// the resolved object, which may be null.
        /// </summary>
        public delegate void FloatEvent(string fieldName, float value);
        public delegate void Vector3Event(string fieldName, Vector3 value);
        public delegate void ColorEvent(string fieldName, Color value);
        public delegate void ObjectEvent(string fieldName, LevelEditorObject value);
        public delegate void ToggleEvent(string fieldName, bool value);
        public delegate void StringEvent(string fieldName, string value);
    }
}
