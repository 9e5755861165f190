/*
 * Snapshots a named on/off field into a serializable pair that is compared and hashed by both its
 * name and its flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct ToggleData : IEquatable<ToggleData>
    {
        [SerializeField] private string n;
        /// <summary>
        /// A default ToggleData has a null name and a false value.
        /// </summary>
        [SerializeField] private bool v;

        public string Name { get { return n; } }

        public bool Value { get { return v; } }

        public ToggleData(ObjectVariables.ToggleField toggleField)
        {
            n = toggleField.Name;
            v = toggleField.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ToggleData toggleData)
            {
                return Equals(toggleData);
            }

            return false;
        }

        public bool Equals(ToggleData other)
        {
            return n == other.n && v == other.v;
        }

        /// <summary>
        /// Folds the name hash, then the flag hash, into the seed by multiply-and-add; because
        /// Equals uses the same two fields, equal values always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1902517854;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(n);
            hashCode = hashCode * -1521134295 + v.GetHashCode();
            return hashCode;
        }
    }
}
