/*
 * Gives the program two ways to call the same libudev functions. LinkedLibudevBinding binds each
 * one through DllImport to a fixed soname, while LibudevBinding<TLocator> lets a locator struct
 * find and open a library at run time and then resolves every export once into a function pointer.
 * The generic class's static fields initialize in order on first use, so the library is opened
 * before any export is looked up, and each closed type, such as LibudevBinding<ProbedLibudev>,
 * keeps its own handle and pointers. String arguments are copied into UTF-8 buffers that live for
 * one call only, and string results come back as Utf8Pointer over libudev's own memory.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Finds and opens a libudev library. Throws DllNotFoundException when it can't.
/// </summary>
internal interface ILibudevLocator {
    /// <summary>
    /// LibudevBinding calls Open on a default instance once per closed generic type, from its type
    /// initializer, and uses the returned handle for every GetExport.
    /// </summary>
    IntPtr Open();
}

/// <summary>
/// The older soname, opened directly with dlopen.
/// </summary>
internal struct DlopenLibudev : ILibudevLocator {
    public IntPtr Open() {
        // NativeLibrary.Load searches the loader's usual paths for this bare name and throws
        // DllNotFoundException when none holds it, so no other name is tried.
        return NativeLibrary.Load("libudev.so.0");
    }
}

/// <summary>
/// The first of the usual names and library folders that opens.
/// </summary>
internal struct ProbedLibudev : ILibudevLocator {
    /// <summary>
    /// Tried in this order: the unversioned name through the loader's search, then absolute .so.1
    /// paths, then .so.0 paths. A .so.1 in any listed folder therefore wins over every .so.0.
    /// </summary>
    private static readonly string[] Candidates = {
        "libudev.so",
        "/usr/lib/x86_64-linux-gnu/libudev.so.1", "/lib/x86_64-linux-gnu/libudev.so.1",
        "/usr/lib/aarch64-linux-gnu/libudev.so.1", "/usr/lib64/libudev.so.1", "/usr/lib/libudev.so.1",
        "/usr/lib/x86_64-linux-gnu/libudev.so.0", "/usr/lib64/libudev.so.0", "/usr/lib/libudev.so.0",
    };

    public IntPtr Open() {
        IntPtr handle;
        for(int i = 0; i < Candidates.Length; i++) {
            // TryLoad returns false rather than throwing, so a missing or unloadable file just
            // moves the loop on. The first handle that loads is returned, and no later candidate
            // is opened.
            if(NativeLibrary.TryLoad(Candidates[i], out handle)) return handle;
        }
        // Reached only when all nine candidates fail to load.
        throw new DllNotFoundException("libudev");
    }
}

/// <summary>
/// The libudev calls that LibudevBackendRouter makes, imported from the library the plug-in is
/// linked against; each throws DllNotFoundException when that library
/// is missing. LibudevBinding makes the same calls on a library opened at run time.
/// </summary>
internal static class LinkedLibudevBinding {

    /// <summary>
    /// DllImport resolves this library on the first call into it, not at load time. A missing
    /// library therefore surfaces as DllNotFoundException at that call, and a missing symbol as
    /// EntryPointNotFoundException at the call that needs it.
    /// </summary>
    private const string Library = "libudev.so.1";

    /// <summary>
    /// The unref imports keep libudev's pointer return, while LibudevBinding's versions discard it
    /// and return void.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_new")] public static extern IntPtr CreateContext();
    [DllImport(Library, EntryPoint = "udev_unref")] public static extern IntPtr ReleaseContext(IntPtr udev);
    [DllImport(Library, EntryPoint = "udev_enumerate_new")] public static extern IntPtr CreateEnumerator(IntPtr udev);
    [DllImport(Library, EntryPoint = "udev_enumerate_unref")] public static extern IntPtr ReleaseEnumerator(IntPtr enumerator);
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem")] public static extern int AddMatchSubsystem(IntPtr enumerator, [MarshalAs(UnmanagedType.LPUTF8Str)] string subsystem);
    /// <summary>
    /// Matches by sysname, the kernel's name for the device, such as event0.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_sysname")] public static extern int AddMatchSysname(IntPtr enumerator, [MarshalAs(UnmanagedType.LPUTF8Str)] string sysname);
    [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices")] public static extern int ScanDevices(IntPtr enumerator);
    /// <summary>
    /// GetFirstListEntry starts a list that GetNextListEntry walks until it returns zero.
    /// GetListEntryName gives each entry's syspath, which is the input for GetDeviceFromSyspath.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry")] public static extern IntPtr GetFirstListEntry(IntPtr enumerator);
    /// <summary>
    /// String getters return Utf8Pointer instead of string, because with a string return the
    /// marshaller would free libudev's buffer as if it owned it.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_list_entry_get_name")] public static extern Utf8Pointer GetListEntryName(IntPtr entry);
    [DllImport(Library, EntryPoint = "udev_list_entry_get_next")] public static extern IntPtr GetNextListEntry(IntPtr entry);
    /// <summary>
    /// String parameters here are marshalled as UTF-8 copies for the length of the call;
    /// LibudevBinding does the same by hand with StringToCoTaskMemUTF8.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_new_from_syspath")] public static extern IntPtr GetDeviceFromSyspath(IntPtr udev, [MarshalAs(UnmanagedType.LPUTF8Str)] string syspath);
    [DllImport(Library, EntryPoint = "udev_device_unref")] public static extern IntPtr ReleaseDevice(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_parent")] public static extern IntPtr GetParentDevice(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_subsystem")] public static extern Utf8Pointer GetDeviceSubsystem(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_devtype")] public static extern Utf8Pointer GetDeviceDevtype(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_syspath")] public static extern Utf8Pointer GetDeviceSyspath(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_sysname")] public static extern Utf8Pointer GetDeviceSysname(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_sysnum")] public static extern Utf8Pointer GetDeviceSysnum(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_devnode")] public static extern Utf8Pointer GetDeviceNode(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_action")] public static extern Utf8Pointer GetDeviceAction(IntPtr device);
    [DllImport(Library, EntryPoint = "udev_device_get_is_initialized")] public static extern int GetDeviceIsInitialized(IntPtr device);
    /// <summary>
    /// A property comes from udev's data for the device, while GetDeviceAttribute reads a sysfs
    /// attribute. Both take the name as a UTF-8 string.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_property_value")] public static extern Utf8Pointer GetDeviceProperty(IntPtr device, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value")] public static extern Utf8Pointer GetDeviceAttribute(IntPtr device, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(Library, EntryPoint = "udev_device_set_sysattr_value")] public static extern int SetDeviceAttributeValue(IntPtr device, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    /// <summary>
    /// The name chooses the netlink event source, "udev" or "kernel" in libudev.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink")] public static extern IntPtr CreateMonitor(IntPtr udev, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype")] public static extern int AddMonitorFilter(IntPtr monitor, [MarshalAs(UnmanagedType.LPUTF8Str)] string subsystem, [MarshalAs(UnmanagedType.LPUTF8Str)] string devtype);
    [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving")] public static extern int EnableMonitorReceiving(IntPtr monitor);
    /// <summary>
    /// This descriptor is the one EventBufferNative.Select can poll with a zeroed TimeValue, so a
    /// caller can check for data before calling ReceiveMonitorDevice.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_get_fd")] public static extern int GetMonitorFd(IntPtr monitor);
    [DllImport(Library, EntryPoint = "udev_monitor_receive_device")] public static extern IntPtr ReceiveMonitorDevice(IntPtr monitor);
}

/// <summary>
/// The libudev calls that LibudevBackendRouter makes, for a library a locator finds and opens at
/// run time (LinkedLibudevBinding declares the same calls). The type
/// initializer opens the library, so every call throws when it can't be used.
/// </summary>
internal static unsafe class LibudevBinding<TLocator> where TLocator : struct, ILibudevLocator {

    /// <summary>
    /// Must stay the first static field. Initializers run in textual order and each Export below
    /// reads _library, so a field placed above it would look up exports against a zero handle. If
    /// Open throws, the type initializer fails, and every later use of this closed type throws
    /// TypeInitializationException wrapping that error.
    /// </summary>
    private static readonly IntPtr _library = default(TLocator).Open();

    /// <summary>
    /// Every export is resolved up front. A single symbol the library lacks makes GetExport throw
    /// EntryPointNotFoundException during type initialization, which leaves the whole type
    /// unusable, even for calls that would not need that symbol.
    /// </summary>
    private static readonly IntPtr _udev_new = Export("udev_new");
    private static readonly IntPtr _udev_unref = Export("udev_unref");
    private static readonly IntPtr _enumerate_new = Export("udev_enumerate_new");
    private static readonly IntPtr _enumerate_unref = Export("udev_enumerate_unref");
    private static readonly IntPtr _enumerate_add_match_subsystem = Export("udev_enumerate_add_match_subsystem");
    private static readonly IntPtr _enumerate_add_match_sysname = Export("udev_enumerate_add_match_sysname");
    private static readonly IntPtr _enumerate_scan_devices = Export("udev_enumerate_scan_devices");
    private static readonly IntPtr _enumerate_get_list_entry = Export("udev_enumerate_get_list_entry");
    private static readonly IntPtr _list_entry_get_name = Export("udev_list_entry_get_name");
    private static readonly IntPtr _list_entry_get_next = Export("udev_list_entry_get_next");
    private static readonly IntPtr _device_new_from_syspath = Export("udev_device_new_from_syspath");
    private static readonly IntPtr _device_unref = Export("udev_device_unref");
    private static readonly IntPtr _device_get_parent = Export("udev_device_get_parent");
    private static readonly IntPtr _device_get_subsystem = Export("udev_device_get_subsystem");
    private static readonly IntPtr _device_get_devtype = Export("udev_device_get_devtype");
    private static readonly IntPtr _device_get_sysname = Export("udev_device_get_sysname");
    private static readonly IntPtr _device_get_syspath = Export("udev_device_get_syspath");
    private static readonly IntPtr _device_get_sysnum = Export("udev_device_get_sysnum");
    private static readonly IntPtr _device_get_devnode = Export("udev_device_get_devnode");
    private static readonly IntPtr _device_get_action = Export("udev_device_get_action");
    private static readonly IntPtr _device_get_is_initialized = Export("udev_device_get_is_initialized");
    private static readonly IntPtr _device_get_property_value = Export("udev_device_get_property_value");
    private static readonly IntPtr _device_get_sysattr_value = Export("udev_device_get_sysattr_value");
    private static readonly IntPtr _device_set_sysattr_value = Export("udev_device_set_sysattr_value");
    private static readonly IntPtr _monitor_new_from_netlink = Export("udev_monitor_new_from_netlink");
    private static readonly IntPtr _monitor_filter_add_match_subsystem_devtype = Export("udev_monitor_filter_add_match_subsystem_devtype");
    private static readonly IntPtr _monitor_enable_receiving = Export("udev_monitor_enable_receiving");
    private static readonly IntPtr _monitor_get_fd = Export("udev_monitor_get_fd");
    private static readonly IntPtr _monitor_receive_device = Export("udev_monitor_receive_device");

    /// <summary>
    /// GetExport throws rather than returning zero for a missing name, so every field holds a
    /// non-zero address once initialization succeeds.
    /// </summary>
    private static IntPtr Export(string name) {
        return NativeLibrary.GetExport(_library, name);
    }

    #region Context

    /// <summary>
    /// Each call casts the stored address to an unmanaged function pointer whose signature must
    /// match the C prototype. No marshalling happens on these calls, so only blittable types such
    /// as IntPtr, int and void* can pass, which is why strings go through manual UTF-8 buffers.
    /// </summary>
    public static IntPtr CreateContext() { return ((delegate* unmanaged<IntPtr>)_udev_new)(); }

    /// <summary>
    /// The pointer udev_unref returns is dropped, so this method and the other Release methods
    /// return nothing.
    /// </summary>
    public static void ReleaseContext(IntPtr udev) { ((delegate* unmanaged<IntPtr, IntPtr>)_udev_unref)(udev); }

    #endregion

    #region Enumerator

    /// <summary>udev_enumerate_new</summary>
    public static IntPtr CreateEnumerator(IntPtr udev) { return ((delegate* unmanaged<IntPtr, IntPtr>)_enumerate_new)(udev); }

    /// <summary>udev_enumerate_unref</summary>
    public static void ReleaseEnumerator(IntPtr enumerator) { ((delegate* unmanaged<IntPtr, IntPtr>)_enumerate_unref)(enumerator); }

    /// <summary>udev_enumerate_add_match_subsystem</summary>
    public static int AddMatchSubsystem(IntPtr enumerator, string subsystem) { return CallWithString(_enumerate_add_match_subsystem, enumerator, subsystem); }

    /// <summary>udev_enumerate_add_match_sysname</summary>
    public static int AddMatchSysname(IntPtr enumerator, string sysname) { return CallWithString(_enumerate_add_match_sysname, enumerator, sysname); }

    /// <summary>udev_enumerate_scan_devices</summary>
    public static int ScanDevices(IntPtr enumerator) { return ((delegate* unmanaged<IntPtr, int>)_enumerate_scan_devices)(enumerator); }

    /// <summary>udev_enumerate_get_list_entry</summary>
    public static IntPtr GetFirstListEntry(IntPtr enumerator) { return ((delegate* unmanaged<IntPtr, IntPtr>)_enumerate_get_list_entry)(enumerator); }

    /// <summary>udev_list_entry_get_name: the device's syspath</summary>
    public static Utf8Pointer GetListEntryName(IntPtr entry) { return ((delegate* unmanaged<IntPtr, void*>)_list_entry_get_name)(entry); }

    /// <summary>udev_list_entry_get_next</summary>
    public static IntPtr GetNextListEntry(IntPtr entry) { return ((delegate* unmanaged<IntPtr, IntPtr>)_list_entry_get_next)(entry); }

    #endregion

    #region Device

    /// <summary>udev_device_new_from_syspath</summary>
    public static IntPtr GetDeviceFromSyspath(IntPtr udev, string syspath) {
        // A null syspath gives IntPtr.Zero, which reaches libudev as NULL. Otherwise the
        // NUL-terminated UTF-8 copy is freed in finally, even when the call throws, so it lives
        // only for this call.
        IntPtr text = Marshal.StringToCoTaskMemUTF8(syspath);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, IntPtr>)_device_new_from_syspath)(udev, text);
        } finally {
            Marshal.FreeCoTaskMem(text);
        }
    }

    /// <summary>udev_device_unref</summary>
    public static void ReleaseDevice(IntPtr device) { ((delegate* unmanaged<IntPtr, IntPtr>)_device_unref)(device); }

    /// <summary>udev_device_get_parent: borrowed from the child, never released</summary>
    public static IntPtr GetParentDevice(IntPtr device) { return ((delegate* unmanaged<IntPtr, IntPtr>)_device_get_parent)(device); }

    /// <summary>udev_device_get_subsystem</summary>
    public static Utf8Pointer GetDeviceSubsystem(IntPtr device) { return GetString(_device_get_subsystem, device); }

    /// <summary>udev_device_get_devtype</summary>
    public static Utf8Pointer GetDeviceDevtype(IntPtr device) { return GetString(_device_get_devtype, device); }

    /// <summary>udev_device_get_syspath</summary>
    public static Utf8Pointer GetDeviceSyspath(IntPtr device) { return GetString(_device_get_syspath, device); }

    /// <summary>udev_device_get_sysname</summary>
    public static Utf8Pointer GetDeviceSysname(IntPtr device) { return GetString(_device_get_sysname, device); }

    /// <summary>udev_device_get_sysnum</summary>
    public static Utf8Pointer GetDeviceSysnum(IntPtr device) { return GetString(_device_get_sysnum, device); }

    /// <summary>udev_device_get_devnode: the path to open, such as /dev/input/event0</summary>
    public static Utf8Pointer GetDeviceNode(IntPtr device) { return GetString(_device_get_devnode, device); }

    /// <summary>udev_device_get_action: "add" or "remove" for a monitor's device</summary>
    public static Utf8Pointer GetDeviceAction(IntPtr device) { return GetString(_device_get_action, device); }

    /// <summary>udev_device_get_is_initialized</summary>
    public static int GetDeviceIsInitialized(IntPtr device) { return ((delegate* unmanaged<IntPtr, int>)_device_get_is_initialized)(device); }

    /// <summary>udev_device_get_property_value</summary>
    public static Utf8Pointer GetDeviceProperty(IntPtr device, string name) { return GetString(_device_get_property_value, device, name); }

    /// <summary>udev_device_get_sysattr_value</summary>
    public static Utf8Pointer GetDeviceAttribute(IntPtr device, string name) { return GetString(_device_get_sysattr_value, device, name); }

    /// <summary>udev_device_set_sysattr_value</summary>
    public static int SetDeviceAttributeValue(IntPtr device, string name, string value) {
        // Both strings are copied before the call and both are freed in finally. FreeCoTaskMem
        // ignores a zero pointer, so a null value is passed on as NULL and freed without error.
        IntPtr nameText = Marshal.StringToCoTaskMemUTF8(name);
        IntPtr valueText = Marshal.StringToCoTaskMemUTF8(value);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, IntPtr, int>)_device_set_sysattr_value)(device, nameText, valueText);
        } finally {
            Marshal.FreeCoTaskMem(nameText);
            Marshal.FreeCoTaskMem(valueText);
        }
    }

    #endregion

    #region Monitor

    /// <summary>udev_monitor_new_from_netlink</summary>
    public static IntPtr CreateMonitor(IntPtr udev, string name) {
        // The name buffer is freed as soon as the call returns, as in GetDeviceFromSyspath.
        IntPtr text = Marshal.StringToCoTaskMemUTF8(name);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, IntPtr>)_monitor_new_from_netlink)(udev, text);
        } finally {
            Marshal.FreeCoTaskMem(text);
        }
    }

    /// <summary>udev_monitor_filter_add_match_subsystem_devtype; a null devtype matches any</summary>
    public static int AddMonitorFilter(IntPtr monitor, string subsystem, string devtype) {
        IntPtr subsystemText = Marshal.StringToCoTaskMemUTF8(subsystem);
        // A null devtype becomes IntPtr.Zero here, which is how that null reaches libudev as NULL,
        // and freeing IntPtr.Zero below does nothing. For example, ("input", null) passes a UTF-8
        // "input" and NULL.
        IntPtr devtypeText = Marshal.StringToCoTaskMemUTF8(devtype);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, IntPtr, int>)_monitor_filter_add_match_subsystem_devtype)(monitor, subsystemText, devtypeText);
        } finally {
            Marshal.FreeCoTaskMem(subsystemText);
            Marshal.FreeCoTaskMem(devtypeText);
        }
    }

    /// <summary>udev_monitor_enable_receiving</summary>
    public static int EnableMonitorReceiving(IntPtr monitor) { return ((delegate* unmanaged<IntPtr, int>)_monitor_enable_receiving)(monitor); }

    /// <summary>udev_monitor_get_fd</summary>
    public static int GetMonitorFd(IntPtr monitor) { return ((delegate* unmanaged<IntPtr, int>)_monitor_get_fd)(monitor); }

    /// <summary>udev_monitor_receive_device</summary>
    public static IntPtr ReceiveMonitorDevice(IntPtr monitor) { return ((delegate* unmanaged<IntPtr, IntPtr>)_monitor_receive_device)(monitor); }

    #endregion

    /// <summary>
    /// No copy is made: the Utf8Pointer points into memory libudev holds for the device, so it
    /// should be read before that device is released.
    /// </summary>
    private static Utf8Pointer GetString(IntPtr function, IntPtr device) {
        return ((delegate* unmanaged<IntPtr, void*>)function)(device);
    }

    /// <summary>
    /// The name buffer is freed once the lookup returns; the result points into libudev's data, not
    /// into that buffer.
    /// </summary>
    private static Utf8Pointer GetString(IntPtr function, IntPtr device, string name) {
        IntPtr text = Marshal.StringToCoTaskMemUTF8(name);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, void*>)function)(device, text);
        } finally {
            Marshal.FreeCoTaskMem(text);
        }
    }

    /// <summary>
    /// Shared by the enumerator match calls, which take a handle and one string and return
    /// libudev's int status.
    /// </summary>
    private static int CallWithString(IntPtr function, IntPtr handle, string value) {
        IntPtr text = Marshal.StringToCoTaskMemUTF8(value);
        try {
            return ((delegate* unmanaged<IntPtr, IntPtr, int>)function)(handle, text);
        } finally {
            Marshal.FreeCoTaskMem(text);
        }
    }
}
