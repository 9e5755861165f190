/*
 * Picks one of three libudev bindings once, when the type is first used, and forwards every udev
 * call to that binding. The static constructor tries the linked, dlopen and probed bindings in
 * that order by creating and releasing a context. The first binding whose calls don't throw is
 * stored in _version and never changes afterward. Each public wrapper switches on that stored
 * kind. When no binding worked, the wrappers return IntPtr.Zero, -1 or a default Utf8Pointer, and
 * the release methods do nothing. FindDeviceBySubsystem is the only method with logic of its own:
 * it walks up a device's parents through GetParentDevice, GetDeviceSubsystem and GetDeviceDevtype
 * until one matches.
 */
using System;
using DlopenLibudevBinding = LibudevBinding<DlopenLibudev>;
using ProbedLibudevBinding = LibudevBinding<ProbedLibudev>;

internal static class LibudevBackendRouter {
    /// <summary>
    /// Only the static constructor writes this field, and it is readonly, so every later call in
    /// the process goes to the same binding. None means no binding passed its probe.
    /// </summary>
    private static readonly BackendKind _version;

    /// <summary>
    /// Attempts to determine which udev binding can be used. The choice is locked in, so only
    /// one binding of udev can be used until the program is restarted.
    /// </summary>
    static LibudevBackendRouter() {
        // This is set first so that, if all three probes throw, the field stays None and every
        // wrapper falls into its default branch.
        _version = BackendKind.None;
        try {
            // A probe passes when CreateContext and ReleaseContext return without throwing. A zero
            // handle still selects the binding, because only an exception moves on to the next
            // one. A non-zero context is released so the probe doesn't keep a udev context alive
            // for the rest of the program.
            var handle = LinkedLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                LinkedLibudevBinding.ReleaseContext(handle);
            }
            _version = BackendKind.Linked;
            return;
        } catch { }
        try {
            // This binding is tried second, only when the linked calls threw.
            var handle = DlopenLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                DlopenLibudevBinding.ReleaseContext(handle);
            }
            _version = BackendKind.Dlopen;
            return;
        } catch { }
        try {
            // This binding is tried last, under the same throw-or-pass rule as the first two.
            var handle = ProbedLibudevBinding.CreateContext();
            if (handle != IntPtr.Zero) {
                ProbedLibudevBinding.ReleaseContext(handle);
            }
            _version = BackendKind.Probed;
            return;
        } catch { }
        // This line runs only when all three tries threw. It only logs and throws nothing, so
        // callers learn of the failure through the zero and -1 results the wrappers give.
        Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
    }

    #region Unified

    /// <summary>
    /// Frees resources held by udev.
    /// </summary>
    public static void ReleaseContext(IntPtr handle) {
        // With _version still None, no case matches, so the handle is left untouched and nothing
        // is freed.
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
        // Here Probed is listed before Dlopen, unlike the probe order. Because only one kind is
        // ever stored, the case order changes nothing.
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

    /// <summary>
    /// As with ReleaseContext, this does nothing when no binding was found.
    /// </summary>
    public static void ReleaseEnumerator(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                LinkedLibudevBinding.ReleaseEnumerator(handle);
                break;
            case BackendKind.Probed:
                ProbedLibudevBinding.ReleaseEnumerator(handle);
                break;
            case BackendKind.Dlopen:
                DlopenLibudevBinding.ReleaseEnumerator(handle);
                break;
        }
    }

    /// <summary>
    /// Creates a device enumerator. Returns IntPtr.Zero on failure.
    /// </summary>
    public static IntPtr CreateEnumerator(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.CreateEnumerator(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.CreateEnumerator(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.CreateEnumerator(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// When no binding was found, -1 is returned without calling anything. Otherwise the binding's
    /// own result is passed through unchanged.
    /// </summary>
    public static int AddMatchSubsystem(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.AddMatchSubsystem(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.AddMatchSubsystem(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.AddMatchSubsystem(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// This uses the same -1 default as AddMatchSubsystem. The name goes to the binding as given.
    /// </summary>
    public static int AddMatchSysname(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.AddMatchSysname(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.AddMatchSysname(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.AddMatchSysname(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// This returns -1 under None, matching the other int-returning wrappers.
    /// </summary>
    public static int ScanDevices(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.ScanDevices(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.ScanDevices(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.ScanDevices(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Under None this returns IntPtr.Zero, and GetNextListEntry does the same. A caller that steps
    /// through entries until it gets a zero pointer therefore sees an empty list.
    /// </summary>
    public static IntPtr GetFirstListEntry(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetFirstListEntry(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetFirstListEntry(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetFirstListEntry(handle);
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

    /// <summary>
    /// This returns IntPtr.Zero under None, the same value the context and enumerator wrappers
    /// give, so a caller's zero check covers both cases.
    /// </summary>
    public static IntPtr GetDeviceFromSyspath(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceFromSyspath(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceFromSyspath(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceFromSyspath(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Gets the device's parent, or returns IntPtr.Zero if missing.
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

    /// <summary>
    /// Attempts to find a parent of the device of a given subsystem and of a specific type, if no
    /// type is specified, the first parent of that subsystem will be returned.
    /// </summary>
    public static IntPtr FindDeviceBySubsystem(IntPtr handle, string subsystem, string type) {
        // The public entry does nothing but delegate to the core method.
        return FindDeviceBySubsystemCore(handle, subsystem, type);
    }

    /// <summary>
    /// Both subsystem and type are compared ordinally, ignoring case. Example: a device has parent
    /// A (subsystem "usb", devtype "usb_interface") and then grandparent B ("usb", "usb_device").
    /// With subsystem "USB" and type "usb_device", A fails the devtype test and B is returned. With
    /// type null, A is returned without its devtype being read.
    /// </summary>
    private static IntPtr FindDeviceBySubsystemCore(IntPtr handle, string subsystem, string type) {
        // A zero device returns IntPtr.Zero before the subsystem is checked. A blank subsystem
        // therefore throws only when a real device is given.
        if (handle == IntPtr.Zero) return IntPtr.Zero;
        if (String.IsNullOrEmpty(subsystem)) {
            throw new ArgumentNullException("subsystem cannot be blank.");
        }

        // A failure while moving to the next parent ends the search, and IntPtr.Zero is returned as
        // if nothing matched.
        try {
            // The walk starts from the handle itself, and the while condition replaces it before
            // each check.
            var parent = handle;
            // The device passed in is never examined itself. The loop moves up before each check,
            // so the first device looked at is its parent. The walk ends when there is no parent.
            while ((parent = GetParentDevice(parent)) != IntPtr.Zero) {
                // A failure while reading one parent skips only that parent. The walk goes on with
                // the next one.
                try {
                    string str;
                    // The result is cast to string, so a parent whose subsystem is empty or null is
                    // skipped rather than compared.
                    str = (string) GetDeviceSubsystem(parent);
                    if (String.IsNullOrEmpty(str)) continue;
                    if (!subsystem.Equals(str, StringComparison.OrdinalIgnoreCase)) continue;
                    // With no type given, the first parent whose subsystem matches is returned, and
                    // its devtype is not read.
                    if (String.IsNullOrEmpty(type)) return parent;
                    // At this point type is non-empty, so a parent with a null devtype makes the
                    // Equals below false and that parent is skipped.
                    str = (string) GetDeviceDevtype(parent);
                    if (!type.Equals(str, StringComparison.OrdinalIgnoreCase)) continue;
                    return parent;
                } catch { } // empty catch required
            }
        } catch { } // empty catch required
        return IntPtr.Zero;
    }

    /// <summary>
    /// This wrapper and the other string wrappers return a Utf8Pointer. FindDeviceBySubsystemCore
    /// turns it into a string with an explicit cast. Under None the result is default(Utf8Pointer).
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

    public static Utf8Pointer GetDeviceDevtype(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceDevtype(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceDevtype(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceDevtype(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceSyspath(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceSyspath(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceSyspath(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceSyspath(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceSysname(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceSysname(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceSysname(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceSysname(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    public static Utf8Pointer GetDeviceSysnum(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceSysnum(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceSysnum(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceSysnum(handle);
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

    /// <summary>
    /// Under None this returns -1, which is outside libudev's 0 or 1 answer, so a caller can tell a
    /// missing binding apart from a device that is not initialized.
    /// </summary>
    public static int GetDeviceIsInitialized(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceIsInitialized(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceIsInitialized(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceIsInitialized(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The property name is passed through unchanged. Under None the result is
    /// default(Utf8Pointer), the same as the other string wrappers.
    /// </summary>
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
    /// Gets what happened to a device the monitor received, such as "add" or "remove".
    /// </summary>
    public static Utf8Pointer GetDeviceAction(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetDeviceAction(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetDeviceAction(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetDeviceAction(handle);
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

    /// <summary>
    /// This pairs with GetFirstListEntry: each entry handle it returns is passed back in to reach
    /// the next one, and GetListEntryName reads its name.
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

    public static Utf8Pointer GetListEntryName(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetListEntryName(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetListEntryName(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetListEntryName(handle);
            default:
                return default(Utf8Pointer);
        }
    }

    /// <summary>
    /// Under None this returns IntPtr.Zero. The monitor calls that follow it (AddMonitorFilter,
    /// EnableMonitorReceiving, GetMonitorFd, ReceiveMonitorDevice) also return -1 or zero under
    /// None without calling anything.
    /// </summary>
    public static IntPtr CreateMonitor(IntPtr handle, string name) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.CreateMonitor(handle, name);
            case BackendKind.Probed:
                return ProbedLibudevBinding.CreateMonitor(handle, name);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.CreateMonitor(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Both filter strings go to the binding unchanged. Under None the result is -1, as with the
    /// other int results.
    /// </summary>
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

    public static int EnableMonitorReceiving(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.EnableMonitorReceiving(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.EnableMonitorReceiving(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.EnableMonitorReceiving(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Under None this returns -1, which a caller using the result as a Linux file descriptor would
    /// see as invalid.
    /// </summary>
    public static int GetMonitorFd(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.GetMonitorFd(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.GetMonitorFd(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.GetMonitorFd(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Under None this returns IntPtr.Zero. A received device handle can then be passed to
    /// GetDeviceAction and the other device readers.
    /// </summary>
    public static IntPtr ReceiveMonitorDevice(IntPtr handle) {
        switch (_version) {
            case BackendKind.Linked:
                return LinkedLibudevBinding.ReceiveMonitorDevice(handle);
            case BackendKind.Probed:
                return ProbedLibudevBinding.ReceiveMonitorDevice(handle);
            case BackendKind.Dlopen:
                return DlopenLibudevBinding.ReceiveMonitorDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Under None this returns -1. Otherwise the name and value go straight to the chosen binding.
    /// </summary>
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
    /// These are the values _version can hold. None is 0, which is also the enum's default value.
    /// </summary>
    private enum BackendKind : int {
        None = 0,
        Linked = 1,
        Probed = 2,
        Dlopen = 3,
    }
} // static class
