/*
 * Pairs a field name with the integer ID of the object it refers to, copied from an
 * ObjectVariables object field, and compares entries by both.
 */
using System;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct ObjectReferenceData : IEquatable<ObjectReferenceData>
    {
        [SerializeField]
        private string n;
        public string Name => n;
        [SerializeField]
        private int o;
        public int ObjectID => o;

        public ObjectReferenceData(ObjectVariables.ObjectField objectField)
        {
            n = objectField.Name;
            o = objectField.Value;
        }

        public bool Equals(ObjectReferenceData other)
        {
            // Entries match only when ID and name both match; string == is ordinal and
            // case-sensitive and accepts null names.
            return o.Equals(other.o) && n == other.n;
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is ObjectReferenceData)
            {
                ObjectReferenceData castedObj = (ObjectReferenceData)obj;
                return Equals(castedObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies the name and ID hashes by a constant; unchecked lets the result wrap.
                return 17 * 23 * n.GetHashCode() * 23 * o.GetHashCode();
            }
        }
    }
}
