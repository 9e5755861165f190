using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Host {

    /// <summary>
    /// Points the macOS plug-in's framework imports at the simulated HID gamepad
    /// (stubs/native/osx_hid.c, built next to the program), runs its run loop and drives it.
    /// </summary>
    public static unsafe class OsxGamepadStandIn {

        /// <summary>USB product ids the gamepad plugs in with: a generic HID gamepad, or the one the
        /// input library's own HID driver reads.</summary>
        public const int GenericProductId = 0x0001, DriverProductId = 0x0002;

        private static IntPtr _library;

        public static void Install() {
            if(_library != IntPtr.Zero) return;
            string path = Path.Combine(AppContext.BaseDirectory, "libosxhid.so");
            _library = NativeLibrary.Load(path);
            // Called for the plug-in's DllImports and its NativeLibrary loads of the same paths alike;
            // a handle of its own each time, as the plug-in frees what it loads.
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
                name.StartsWith("/System/Library/Frameworks/", StringComparison.Ordinal) ? NativeLibrary.Load(path) : IntPtr.Zero;
        }

        private static IntPtr Export(string name) {
            Install();
            return NativeLibrary.GetExport(_library, name);
        }

        /// <summary>
        /// Delivers the run loop's callbacks (device arrival and removal, element values, input
        /// reports); call once a frame on the thread that started the input library.
        /// </summary>
        public static void Pump() { ((delegate* unmanaged<void>)Export("osx_hid_pump"))(); }

        public static void Plug(int productId = GenericProductId) { ((delegate* unmanaged<int, void>)Export("osx_hid_plug"))(productId); }

        public static void Unplug() { ((delegate* unmanaged<void>)Export("osx_hid_unplug"))(); }

        public static bool IsPlugged { get { return ((delegate* unmanaged<int>)Export("osx_hid_is_plugged"))() != 0; } }

        /// <summary>Moves axis index (0-3: X, Y, Z, Rz) to value, -1 to 1 over its range 0-255.</summary>
        public static void Axis(int index, float value) {
            int raw = (int)Math.Round((Math.Clamp(value, -1f, 1f) + 1f) / 2f * 255f);
            ((delegate* unmanaged<int, int, void>)Export("osx_hid_axis"))(index, raw);
        }

        public static void Button(int index, bool pressed) {
            ((delegate* unmanaged<int, int, void>)Export("osx_hid_button"))(index, pressed ? 1 : 0);
        }

        /// <summary>Presses the hat toward direction 0 (up) to 7 clockwise, or centres it (-1).</summary>
        public static void Hat(int direction) { ((delegate* unmanaged<int, void>)Export("osx_hid_hat"))(direction); }

        /// <summary>The motors' levels (0-255) last sent through ForceFeedback; returns the updates
        /// seen, and the initialisations in inits.</summary>
        public static int Rumble(out int left, out int right, out int inits) {
            int l, r, i;
            int updates = ((delegate* unmanaged<int*, int*, int*, int>)Export("osx_hid_rumble"))(&l, &r, &i);
            left = l;
            right = r;
            inits = i;
            return updates;
        }

        /// <summary>Calls made to keep the system awake.</summary>
        public static int SleepCalls { get { return ((delegate* unmanaged<int>)Export("osx_hid_sleep_calls"))(); } }

    }
}
