// Stand-in for the Anti-Cheat Toolkit's obscured types (the package is not in the repository).
// The real ones keep their value encrypted in memory; these keep it plain in a serialized field
// (so JsonUtility and Instantiate copy it) and behave as the plain type through implicit
// conversions both ways: arithmetic, comparisons, `&`, array indexes and `+=` go through them.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes {

    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IFormattable {

        [SerializeField] private int hiddenValue;

        public ObscuredInt(int value) { hiddenValue = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }

        public static ObscuredInt operator ++(ObscuredInt value) { return new ObscuredInt(value.hiddenValue + 1); }
        public static ObscuredInt operator --(ObscuredInt value) { return new ObscuredInt(value.hiddenValue - 1); }

        public bool Equals(ObscuredInt other) { return hiddenValue == other.hiddenValue; }
        public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public int CompareTo(ObscuredInt other) { return hiddenValue.CompareTo(other.hiddenValue); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return hiddenValue.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IFormattable {

        [SerializeField] private float hiddenValue;

        public ObscuredFloat(float value) { hiddenValue = value; }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.hiddenValue; }

        public static ObscuredFloat operator ++(ObscuredFloat value) { return new ObscuredFloat(value.hiddenValue + 1f); }
        public static ObscuredFloat operator --(ObscuredFloat value) { return new ObscuredFloat(value.hiddenValue - 1f); }

        public bool Equals(ObscuredFloat other) { return hiddenValue.Equals(other.hiddenValue); }
        public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public int CompareTo(ObscuredFloat other) { return hiddenValue.CompareTo(other.hiddenValue); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return hiddenValue.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool> {

        [SerializeField] private bool hiddenValue;

        public ObscuredBool(bool value) { hiddenValue = value; }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.hiddenValue; }

        public bool Equals(ObscuredBool other) { return hiddenValue == other.hiddenValue; }
        public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    /// <summary>A class, as in the toolkit: a null ObscuredString converts to a null string.</summary>
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString> {

        [SerializeField] private string hiddenValue;

        public ObscuredString() { }

        public ObscuredString(string value) { hiddenValue = value; }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return ReferenceEquals(value, null) ? null : value.hiddenValue; }

        public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
        public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

        public int Length { get { return hiddenValue == null ? 0 : hiddenValue.Length; } }

        public bool Equals(ObscuredString other) { return !ReferenceEquals(other, null) && hiddenValue == other.hiddenValue; }
        public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
        public override int GetHashCode() { return hiddenValue == null ? 0 : hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue; }
    }
}
