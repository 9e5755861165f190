/*
 * Named float value copied from an ObjectVariables float field, with value equality over name and
 * number so saved entries can be compared.
 */
using System;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct FloatData : IEquatable<FloatData>
    {
        [SerializeField]
        private string n;
        public string Name => n;
        [SerializeField]
        private float v;
        public float Value => v;

        public FloatData(ObjectVariables.FloatField floatField)
        {
            n = floatField.Name;
            v = floatField.Value;
        }

        /// <summary>
        /// float.Equals treats NaN as equal to NaN, unlike ==, so two NaN entries with the same
        /// name match.
        /// </summary>
        public bool Equals(FloatData other)
        {
            return v.Equals(other.v) && n == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is FloatData)
            {
                FloatData castedObj = (FloatData)obj;
                return Equals(castedObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the product of the hashes wrap on overflow instead of throwing.
            unchecked
            {
                return 17 * 23 * n.GetHashCode() * 23 * v.GetHashCode();
            }
        }
    }
}
