// Stand-in for the input library core (Rewired), which is not in the repository: the helper
// classes of Rewired.Utils that the plug-ins call.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Rewired.Data.Mapping;

namespace Rewired.Utils {

    public static class MathTools {

        /// <summary>
        /// Maps a value linearly from one range onto another.
        /// </summary>
        public static float ValueInNewRange(float value, float oldMin, float oldMax, float newMin, float newMax) {
            if(oldMax == oldMin) return newMin;
            return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
        }

        public static float Clamp01(float value) {
            if(value < 0f) return 0f;
            if(value > 1f) return 1f;
            return value;
        }

        public static int Min(int a, int b) { return a < b ? a : b; }

        public static float Abs(float value) { return value < 0f ? -value : value; }

        public static int Abs(int value) { return value < 0 ? -value : value; }

        public static int Sign(int value) { return value > 0 ? 1 : value < 0 ? -1 : 0; }

        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }

        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }

        /// <summary>
        /// Whether two floats differ by no more than their rounding: a millionth of the larger
        /// magnitude, or a few of the smallest floats near zero.
        /// </summary>
        public static bool Approximately(float a, float b) {
            float tolerance = Math.Max(1e-6f * Math.Max(Abs(a), Abs(b)), float.Epsilon * 8f);
            return Abs(b - a) < tolerance;
        }
    }

    public static class ArrayTools {

        public static void Fill<T>(T[] array, T value) {
            if(array == null) return;
            for(int i = 0; i < array.Length; i++) array[i] = value;
        }
    }

    public static class CollectionTools {

        /// <summary>
        /// The value under the key, or the type's default when the key is missing or holds a value
        /// of another type.
        /// </summary>
        public static T GetDictionaryValueSafe<T>(System.Collections.Generic.Dictionary<string, object> dictionary, string key) {
            object value;
            if(dictionary == null || key == null || !dictionary.TryGetValue(key, out value) || !(value is T)) return default(T);
            return (T)value;
        }
    }

    public static class NativeTools {

        public static IntPtr OffsetIntPtr(IntPtr pointer, int offset) {
            return IntPtr.Add(pointer, offset);
        }
    }

    public static class MiscTools {

        /// <summary>
        /// A GUID made from the SHA-1 hash of the string's UTF-8 bytes: the same string always
        /// gives the same GUID.
        /// </summary>
        public static Guid CreateGuidHashSHA1(string value) {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
            byte[] bytes = new byte[16];
            Array.Copy(hash, bytes, 16);
            return new Guid(bytes);
        }

        public static Guid CreateHIDProductGuid(int vendorId, int productId) {
            return new Guid((uint)(((productId & 0xFFFF) << 16) | (vendorId & 0xFFFF)), 0, 0, 0, 0, 0x50, 0x49, 0x44, 0x56, 0x49, 0x44);
        }
    }

    public static class StringTools {

        /// <summary>
        /// Removes control characters and surrounding white space from a string a device reported.
        /// </summary>
        public static string SanitizeDeviceString(string value) {
            if(value == null) return null;
            var builder = new StringBuilder(value.Length);
            for(int i = 0; i < value.Length; i++) {
                if(!char.IsControl(value[i])) builder.Append(value[i]);
            }
            return builder.ToString().Trim();
        }
    }

    public static class SystemInfo {

        public static bool is64Bit {
            get { return IntPtr.Size == 8; }
        }
    }

    public static class UnityTools {

        /// <summary>
        /// The platform the engine reports.
        /// </summary>
        public static Platforms.Platform platform {
            get {
                switch(UnityEngine.Application.platform) {
                    case UnityEngine.RuntimePlatform.LinuxPlayer:
                    case UnityEngine.RuntimePlatform.LinuxEditor:
                        return Platforms.Platform.Linux;
                    case UnityEngine.RuntimePlatform.OSXPlayer:
                    case UnityEngine.RuntimePlatform.OSXEditor:
                        return Platforms.Platform.OSX;
                    case UnityEngine.RuntimePlatform.WindowsPlayer:
                    case UnityEngine.RuntimePlatform.WindowsEditor:
                        return Platforms.Platform.Windows;
                    default:
                        return Platforms.Platform.Unknown;
                }
            }
        }
    }

    public static class InputTools {

        /// <summary>
        /// A hardware identifier in one form: no white space, lower case.
        /// </summary>
        public static string FormatHardwareIdentifierString(string value) {
            if(value == null) return string.Empty;
            return Regex.Replace(value, @"\s+", "").ToLowerInvariant();
        }

        /// <summary>
        /// When the settings force 4-way hats on unknown controllers, the hat becomes 4-way and its
        /// diagonal directions read as never pressed (false).
        /// </summary>
        public static bool HandleForced4WayHatsOnUnknownControllers(int directionIndex, ref HatType hatType) {
            if(!ReInput.configVars.force4WayHatsOnUnknownControllers) return true;
            hatType = HatType.FourWay;
            return directionIndex % 2 == 0;
        }
    }
}

namespace Rewired.Utils.Classes.Data {

    /// <summary>
    /// A zero-filled block of unmanaged memory, freed on dispose or finalization.
    /// </summary>
    public class NativeBuffer : IDisposable {

        private IntPtr _pointer;
        private readonly int _length;

        public IntPtr Pointer {
            get { return _pointer; }
        }

        public int Length {
            get { return _length; }
        }

        public NativeBuffer(int size) {
            _length = size;
            _pointer = Marshal.AllocHGlobal(size > 0 ? size : 1);
            for(int i = 0; i < size; i++) Marshal.WriteByte(_pointer, i, 0);
        }

        public byte this[int index] {
            get { CheckRange(index, 1); return Marshal.ReadByte(_pointer, index); }
            set { CheckRange(index, 1); Marshal.WriteByte(_pointer, index, value); }
        }

        public void Write(byte value, int offset) { CheckRange(offset, 1); Marshal.WriteByte(_pointer, offset, value); }

        public void Write(short value, int offset) { CheckRange(offset, 2); Marshal.WriteInt16(_pointer, offset, value); }

        public void Write(ushort value, int offset) { Write(unchecked((short)value), offset); }

        public void Write(int value, int offset) { CheckRange(offset, 4); Marshal.WriteInt32(_pointer, offset, value); }

        public short ReadShort(int offset) { CheckRange(offset, 2); return Marshal.ReadInt16(_pointer, offset); }

        public static explicit operator IntPtr(NativeBuffer buffer) {
            return buffer != null ? buffer._pointer : IntPtr.Zero;
        }

        private void CheckRange(int offset, int size) {
            if(offset < 0 || offset + size > _length) throw new ArgumentOutOfRangeException("offset");
        }

        public void Dispose() {
            Free();
            GC.SuppressFinalize(this);
        }

        ~NativeBuffer() {
            Free();
        }

        private void Free() {
            if(_pointer == IntPtr.Zero) return;
            Marshal.FreeHGlobal(_pointer);
            _pointer = IntPtr.Zero;
        }
    }
}

namespace Rewired.HID {

    /// <summary>
    /// Devices that need special handling. The stand-in knows of none, so every query answers as
    /// for an ordinary device.
    /// </summary>
    public static class SpecialDevices {

        public static bool RequiresRelativeToAbsoluteAxisConversion(ushort vendorId, ushort productId, object deviceInfo) { return false; }

        public static float GetRelativeToAbsoluteAxisEventTimeout(ushort vendorId, ushort productId, object deviceInfo) { return 0f; }

        public static void GetRelativeAxisRanges(ushort vendorId, ushort productId, out int minLogicalValue, out int maxLogicalValue, out int physicalValueRange) {
            minLogicalValue = 0;
            maxLogicalValue = 0;
            physicalValueRange = 0;
        }

        public static bool IsSupportedSpecialDevice(ushort vendorId, ushort productId, object deviceInfo) { return false; }
    }
}
