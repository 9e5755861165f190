/*
 * Snapshots a named string field into a serializable pair that is compared and hashed by both its
 * name and its value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct StringData : IEquatable<StringData>
    {
        [SerializeField] private string n;
        [SerializeField] private string v;

        public string Name { get { return n; } }

        public string Value { get { return v; } }

        /// <summary>
        /// Copies the field's current name and value; later changes to the field don't reach this
        /// struct.
        /// </summary>
        public StringData(ObjectVariables.StringField stringField)
        {
            n = stringField.Name;
            v = stringField.Value;
        }

        /// <summary>
        /// Any object that is not a StringData, including null, yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is StringData stringData)
            {
                return Equals(stringData);
            }

            return false;
        }

        public bool Equals(StringData other)
        {
            // The string == operator compares ordinally by content, so two null names or two null
            // values count as equal.
            return n == other.n && v == other.v;
        }

        public override int GetHashCode()
        {
            var hashCode = -1902517854;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(n);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(v);
            return hashCode;
        }
    }
}
