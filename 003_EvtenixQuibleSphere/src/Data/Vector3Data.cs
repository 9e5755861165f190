/*
 * Named Vector3 value stored for an object variable, compared by name and exact vector.
 */
using System;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    public struct Vector3Data : IEquatable<Vector3Data>
    {
        [SerializeField]
        private string n;
        public string Name => n;
        [SerializeField]
        private Vector3 v;
        public Vector3 Value => v;

        public Vector3Data(string name, Vector3 value)
        {
            n = name;
            v = value;
        }

        public bool Equals(Vector3Data other)
        {
            // Vector3.Equals compares components exactly, unlike Vector3 == which tolerates tiny
            // differences, so (1,2,3) and (1,2,3.000001) are not equal here.
            return v.Equals(other.v) && n == other.n;
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is Vector3Data)
            {
                Vector3Data castedObj = (Vector3Data)obj;
                return Equals(castedObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Unchecked makes the hash product wrap on overflow.
            unchecked
            {
                return 17 * 23 * n.GetHashCode() * 23 * v.GetHashCode();
            }
        }
    }
}
