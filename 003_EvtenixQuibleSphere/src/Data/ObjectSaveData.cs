/*
 * Snapshot of one level editor object for saving: its name, ID, instance ID, transform and the
 * typed variable values from its ObjectVariables. The constructor reads everything once, so later
 * changes to the object do not show here. Each typed list is returned by reference and can be
 * edited by callers. HasVector3Field lets a loader check for a named vector entry before reading
 * it.
 */
using System;
using System.Collections.Generic;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    internal class ObjectSaveData
    {
        [SerializeField]
        private string n = default;
        public string Name => n;
        [SerializeField]
        private string id = default;
        public string ID => id;
        /// <summary>
        /// Holds -1 until the constructor copies the object's instance ID.
        /// </summary>
        [SerializeField]
        private int iid = -1;
        public int InstanceID => iid;

        [SerializeField]
        private Vector3 p = default;
        public Vector3 Position => p;
        [SerializeField]
        private Vector3 r = default;
        public Vector3 Rotation => r;
        [SerializeField]
        private Vector3 s = default;
        public Vector3 Scale => s;

        [SerializeField]
        private List<FloatData> ff = new List<FloatData>();
        public List<FloatData> FloatFields => ff;

        [SerializeField]
        private List<Vector3Data> v3 = new List<Vector3Data>();
        public List<Vector3Data> Vector3Fields => v3;

        [SerializeField]
        private List<ObjectReferenceData> of = new List<ObjectReferenceData>();
        public List<ObjectReferenceData> ObjectFields => of;

        [SerializeField]
        private List<ColorData> cf = new List<ColorData>();
        public List<ColorData> ColorFields => cf;

        [SerializeField]
        private List<ToggleData> tf = new List<ToggleData>();
        public List<ToggleData> ToggleFields => tf;

        [SerializeField]
        private List<StringData> sf = new List<StringData>();
        public List<StringData> StringFields => sf;


        public ObjectSaveData(LevelEditorObject obj, ObjectVariables variables)
        {
            ff.Clear();

            n = obj.name;
            id = obj.ID;
            iid = obj.InstanceID;

            // Position is world space and rotation is world Euler angles in degrees, while scale
            // is local, so a scaled parent's scale is not included.
            p = obj.transform.position;
            r = obj.transform.eulerAngles;
            s = obj.transform.localScale;

            // With no variables every typed list stays empty and only identity and transform are
            // saved.
            if (variables != null)
            {
                // Each loop appends in array order, so list indexes line up with the source
                // arrays.
                for (int i = 0; i < variables.FloatFields.Length; i++)
                {
                    ff.Add(new FloatData(variables.FloatFields[i]));
                }

                for (int i = 0; i < variables.Vector3Fields.Length; i++)
                {
                    // Vector3 entries are built from the field's name and value rather than from
                    // the field itself.
                    v3.Add(new Vector3Data(variables.Vector3Fields[i].Name, variables.Vector3Fields[i].Value));
                }

                for (int i = 0; i < variables.ObjectFields.Length; i++)
                {
                    of.Add(new ObjectReferenceData(variables.ObjectFields[i]));
                }

                for (int i = 0; i < variables.ColorFields.Length; i++)
                {
                    cf.Add(new ColorData(variables.ColorFields[i]));
                }

                for (int i = 0; i < variables.ToggleFields.Length; i++)
                {
                    tf.Add(new ToggleData(variables.ToggleFields[i]));
                }

                for (int i = 0; i < variables.StringFields.Length; i++)
                {
                    sf.Add(new StringData(variables.StringFields[i]));
                }
            }
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive name match; returns false when the list is
        /// empty.
        /// </summary>
        public bool HasVector3Field(string name)
        {
            for (int i = 0; i < v3.Count; i++)
            {
                if (v3[i].Name == name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
