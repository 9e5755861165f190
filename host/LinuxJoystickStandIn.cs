using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Host {

    /// <summary>
    /// Points the Linux plug-in's libc and libudev imports at the simulated joystick
    /// (stubs/native/linux_joystick.c, built next to the program) and drives that joystick.
    /// </summary>
    public static unsafe class LinuxJoystickStandIn {

        /// <summary>evdev codes of the simulated joystick's axes, by index, with their ranges.</summary>
        private static readonly int[,] Axes = { { 0, -32768, 32767 }, { 1, -32768, 32767 }, { 2, 0, 255 }, { 3, -32768, 32767 }, { 4, -32768, 32767 }, { 5, 0, 255 } };
        /// <summary>Hat x and y for the directions 0 (up) to 7, clockwise.</summary>
        private static readonly int[,] HatDirections = { { 0, -1 }, { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { -1, -1 } };

        private static IntPtr _library;

        public static void Install() {
            if(_library != IntPtr.Zero) return;
            _library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "liblinuxjoystick.so"));
            NativeLibrary.SetDllImportResolver(typeof(Rewired.Utils.Platforms.Linux.Main).Assembly, (name, assembly, searchPath) =>
                name == "libc.so.6" || name.StartsWith("libudev", StringComparison.Ordinal) ? _library : IntPtr.Zero);
        }

        private static IntPtr Export(string name) {
            Install();
            return NativeLibrary.GetExport(_library, name);
        }

        public static void Plug() { ((delegate* unmanaged<void>)Export("linux_joystick_plug"))(); }

        public static void Unplug() { ((delegate* unmanaged<void>)Export("linux_joystick_unplug"))(); }

        public static bool IsPlugged { get { return ((delegate* unmanaged<int>)Export("linux_joystick_is_plugged"))() != 0; } }

        /// <summary>Moves axis index (0-5) to value, -1 to 1 over the axis's whole range.</summary>
        public static void Axis(int index, float value) {
            int min = Axes[index, 1], max = Axes[index, 2];
            int raw = (int)Math.Round(min + (Math.Clamp(value, -1f, 1f) + 1f) / 2f * (max - min));
            ((delegate* unmanaged<int, int, void>)Export("linux_joystick_axis"))(Axes[index, 0], raw);
        }

        public static void Button(int index, bool pressed) {
            ((delegate* unmanaged<int, int, void>)Export("linux_joystick_button"))(index, pressed ? 1 : 0);
        }

        /// <summary>Gives the joystick the relative axes of mask (bit n is evdev REL code n); 0 for none.</summary>
        public static void Relative(int mask) { ((delegate* unmanaged<int, void>)Export("linux_joystick_relative"))(mask); }

        /// <summary>Moves relative axis code (one the joystick has) by delta.</summary>
        public static void Move(int code, int delta) { ((delegate* unmanaged<int, int, void>)Export("linux_joystick_move"))(code, delta); }

        /// <summary>Presses the hat toward direction 0 (up) to 7 clockwise, or centres it (-1).</summary>
        public static void Hat(int direction) {
            int x = direction >= 0 ? HatDirections[direction % 8, 0] : 0;
            int y = direction >= 0 ? HatDirections[direction % 8, 1] : 0;
            ((delegate* unmanaged<int, int, void>)Export("linux_joystick_hat"))(x, y);
        }

        /// <summary>The rumble levels (0-65535) the device plays now; returns the play writes seen.</summary>
        public static int Rumble(out int strong, out int weak) {
            int s, w;
            int count = ((delegate* unmanaged<int*, int*, int>)Export("linux_joystick_rumble"))(&s, &w);
            strong = s;
            weak = w;
            return count;
        }
    }
}
