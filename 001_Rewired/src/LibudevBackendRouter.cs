using System;
using DlopenLibudevBinding = LibudevBinding<DlopenLibudev>;
using ProbedLibudevBinding = LibudevBinding<ProbedLibudev>;

internal static class LibudevBackendRouter {
    private static readonly BackendKind _version;

    /// <summary>
    /// Attempts to determine which udev binding can be used. The choice is locked in, so only
    /// one binding of udev can be used until the program is restarted.
    /// </summary>
    static LibudevBackendRouter() {
        // This is set before any attempt so that the None state is explicit if every binding
        // fails. A static readonly field cannot change after this constructor finishes.
        _version = BackendKind.None;
        try {
            // A binding counts as usable when creating a context does not throw. A zero handle
            // still selects this binding, because only an exception moves on to the next one.
            var handle = LinkedLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                // The probe context is only for testing the binding. It is released at once so
                // that no context outlives static initialization.
                LinkedLibudevBinding.ReleaseContext(handle);
            }
            // The order tried is Linked, then Dlopen, then Probed. The first that does not throw
            // wins, even though the switch statements below list Probed before Dlopen.
            _version = BackendKind.Linked;
            return;
        } catch { }
        try {
            var handle = DlopenLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                DlopenLibudevBinding.ReleaseContext(handle);
            }
            _version = BackendKind.Dlopen;
            return;
        } catch { }
        try {
            var handle = ProbedLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                ProbedLibudevBinding.ReleaseContext(handle);
            }
            _version = BackendKind.Probed;
            return;
        } catch { }
        // When all three throw, the kind stays None and every call below falls through to its
        // default. That default is IntPtr.Zero, -1 or a default Utf8Pointer, so nothing throws
        // later.
        Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
    }

    #region Unified

    /// <summary>
    /// Frees resources held by udev.
    /// </summary>
    public static void ReleaseContext(IntPtr handle) {
        // This follows the same switch as every member in this region. A method with no return
        // value does nothing when no binding was found, so releasing under None is a no-op.
        switch (_version) {
            case BackendKind.Linked:
                LinkedLibudevBinding.ReleaseContext(handle);
                break;
            case BackendKind.Probed:
                ProbedLibudevBinding.ReleaseContext(handle);
                break;
            case BackendKind.Dlopen:
                DlopenLibudevBinding.ReleaseContext(handle);
                break;
        }
    }

    /// <summary>
    /// Creates a udev context. Returns IntPtr.Zero on failure.
    /// </summary>
    public static IntPtr CreateContext() {
        // Under None this returns IntPtr.Zero, the same value a binding returns when creation
        // fails. Callers cannot tell the two cases apart.
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.CreateContext();
            case BackendKind.Probed:
                return ProbedLibudevBinding.CreateContext();
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.CreateContext();
            default:
                return IntPtr.Zero;
        }
    }

    public static void RetainContext(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                LinkedLibudevBinding.RetainContext(handle);
                break;
            case BackendKind.Probed:
                ProbedLibudevBinding.RetainContext(handle);
                break;
            case BackendKind.Dlopen:
                DlopenLibudevBinding.RetainContext(handle);
                break;
        }
    }

    /// <summary>
    /// Gets the device's parent, if it exists.
    /// </summary>
    public static IntPtr GetParentDevice(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetParentDevice(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetParentDevice(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetParentDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    public static int SetSysattrValue(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.SetSysattrValue(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.SetSysattrValue(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.SetSysattrValue(handle, name);
            default:
                // -1 is the fallback for every int-returning member when no binding was found.
                return -1;
        }
    }

    public static int GetSysattrValue(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetSysattrValue(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetSysattrValue(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetSysattrValue(handle, name);
            default:
                return -1;
        }
    }

    public static int GetDevnum(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDevnum(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDevnum(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDevnum(handle);
            default:
                return -1;
        }
    }

    public static IntPtr GetDeviceFileHandle(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceFileHandle(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceFileHandle(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceFileHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Closes and frees resources held by a device.
    /// </summary>
    public static void ReleaseDevice(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                LinkedLibudevBinding.ReleaseDevice(handle);
                break;
            case BackendKind.Probed:
                ProbedLibudevBinding.ReleaseDevice(handle);
                break;
            case BackendKind.Dlopen:
                DlopenLibudevBinding.ReleaseDevice(handle);
                break;
        }
    }

    public static IntPtr GetDeviceByName(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceByName(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceByName(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceByName(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Gets an iterator's pointer to the next device, or returns IntPtr.Zero if missing.
    /// </summary>
    public static IntPtr GetNextListEntry(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetNextListEntry(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetNextListEntry(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetNextListEntry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Attempts to find a udev device of a given subsystem and of a specific type, if no type is
    /// specified, the first device found will be returned.
    /// </summary>
    public static IntPtr FindDeviceBySubsystem(IntPtr handle, string subsystem, string type) {
        return FindDeviceBySubsystemCore(handle, subsystem, type);
    }

    private static IntPtr FindDeviceBySubsystemCore(IntPtr handle, string subsystem, string type) {
        // A zero list handle returns IntPtr.Zero before the subsystem is checked. A blank
        // subsystem therefore throws only when a real list is given.
        if (handle == IntPtr.Zero) return IntPtr.Zero;
        if (String.IsNullOrEmpty(subsystem)) {
            // Both null and "" throw here. The exception is raised before the try blocks below, so
            // those catches do not swallow it.
            throw new ArgumentNullException("subsystem cannot be blank.");
        }

        // A failure while advancing the iterator ends the search, and IntPtr.Zero is returned as
        // if nothing matched.
        try {
            var list = handle;
            // The handle passed in is treated as the first list entry and is never examined
            // itself. The loop advances before each check, so the first entry looked at is the one
            // after it. The walk ends when the next entry is IntPtr.Zero.
            while ((list = GetNextListEntry(list)) != IntPtr.Zero) {
                // A failure while reading one entry skips only that entry. The walk goes on with
                // the next one.
                try {
                    string str;
                    // The entry value is taken to be the subsystem name. The result is cast to
                    // string, so an entry whose value is empty or null is skipped rather than
                    // compared.
                    str = (string) GetEntryValue(list);
                    if (String.IsNullOrEmpty(str)) continue;
                    // The subsystem comparison ignores case and is ordinal. For example, "INPUT"
                    // matches "input".
                    if (!subsystem.Equals(str, StringComparison.OrdinalIgnoreCase)) continue;
                    // With no type given, the first entry whose subsystem matches is returned, and
                    // its devtype is not read.
                    if (String.IsNullOrEmpty(type)) return list;
                    str = (string) GetEntryDevtype(list);
                    // A devtype that comes back null does not match any non-empty type, so the
                    // walk continues.
                    if (!type.Equals(str, StringComparison.OrdinalIgnoreCase)) continue;
                    return list;
                } catch { } // empty catch required
            }
        } catch { } // empty catch required
        return IntPtr.Zero;
    }

    public static Utf8Pointer GetEntryValue(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetEntryValue(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetEntryValue(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetEntryValue(handle);
            default:
                // default(Utf8Pointer) is what callers receive under None.
                // FindDeviceBySubsystemCore casts this value to string and then treats null or
                // empty as "skip".
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetEntryDevtype(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetEntryDevtype(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetEntryDevtype(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetEntryDevtype(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetEntryPath(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetEntryPath(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetEntryPath(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetEntryPath(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceNode(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceNode(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceNode(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceNode(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceTag(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceTag(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceTag(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceTag(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceDriver(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceDriver(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceDriver(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceDriver(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static int GetDeviceMajor(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceMajor(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceMajor(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceMajor(handle);
            default:
                return -1;
        }
    }

    public static Utf8Pointer GetDeviceProperty(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceProperty(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceProperty(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceProperty(handle, name);
            default:
                return default(Utf8Pointer);
        }
    }

    /// <summary>
    /// Gets the device's subsystem, for comparison.
    /// </summary>
    public static Utf8Pointer GetDeviceSubsystem(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceSubsystem(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceSubsystem(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceSubsystem(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceAttribute(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceAttribute(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceAttribute(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceAttribute(handle, name);
            default:
                return default(Utf8Pointer);
        }
    }

    public static IntPtr OpenDeviceHandle(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.OpenDeviceHandle(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.OpenDeviceHandle(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.OpenDeviceHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    public static Utf8Pointer GetDeviceNodeInfo(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceNodeInfo(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceNodeInfo(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceNodeInfo(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static IntPtr GetDeviceLink(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceLink(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceLink(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceLink(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    public static int AddMonitorFilter(IntPtr handle, string subsystem, string devtype) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.AddMonitorFilter(handle, subsystem, devtype);
            case BackendKind.Probed:
                return ProbedLibudevBinding.AddMonitorFilter(handle, subsystem, devtype);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.AddMonitorFilter(handle, subsystem, devtype);
            default:
                return -1;
        }
    }

    public static int GetDeviceFlags(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceFlags(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceFlags(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceFlags(handle);
            default:
                return -1;
        }
    }

    public static int GetDeviceAction(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceAction(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceAction(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceAction(handle);
            default:
                return -1;
        }
    }

    public static IntPtr GetDeviceContext(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceContext(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceContext(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceContext(handle);
            default:
                return IntPtr.Zero;
        }
    }

    public static int SetDeviceAttributeValue(IntPtr handle, string name, string value) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.SetDeviceAttributeValue(handle, name, value);
            case BackendKind.Probed:
                return ProbedLibudevBinding.SetDeviceAttributeValue(handle, name, value);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.SetDeviceAttributeValue(handle, name, value);
            default:
                return -1;
        }
    }

    #endregion

    /// <summary>
    /// The numeric values do not follow the order in which the constructor tries the bindings. None
    /// is 0, so it is also the value the field would hold if the constructor never assigned it.
    /// </summary>
    private enum BackendKind : int {
        None = 0,
        Linked = 1,
        Probed = 2,
        Dlopen = 3,
    }
} // static class
