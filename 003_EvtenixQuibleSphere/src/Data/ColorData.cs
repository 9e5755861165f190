/*
 * Snapshots a named color field into a serializable value pair whose equality and hash both cover
 * the name and the color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct ColorData : IEquatable<ColorData>
    {
        /// <summary>
        /// Both fields feed Equals and GetHashCode, so a field added here must be added to both to
        /// keep equal values hashing equally.
        /// </summary>
        [SerializeField] private string n;
        [SerializeField] private Color c;

        public string Name { get { return n; } }

        public Color Color { get { return c; } }

        public ColorData(ObjectVariables.ColorField colorField)
        {
            n = colorField.Name;
            c = colorField.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ColorData colorData)
            {
                return Equals(colorData);
            }

            return false;
        }

        public bool Equals(ColorData other)
        {
            return n == other.n && c.Equals(other.c);
        }

        public override int GetHashCode()
        {
            var hashCode = -2120626901;
            // The default comparer hashes a null name as 0, so default(ColorData) hashes without
            // throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(n);
            hashCode = hashCode * -1521134295 + c.GetHashCode();
            return hashCode;
        }
    }
}
