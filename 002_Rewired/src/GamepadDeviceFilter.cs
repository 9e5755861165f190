/// <summary>
/// Decides whether a gamepad is ignored by vendor and product ID, using two comma-separated lists
/// read from the SDL_GAMECONTROLLER_IGNORE_DEVICES and SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT
/// environment variables. The first read of IsEnabled loads both lists once; EnsureInitialized just
/// forces that read. When the except list has any entry it acts as an allow list and the plain
/// ignore list is not consulted at all.
/// </summary>
internal static class GamepadDeviceFilter
{
    private static bool s_enabled;
    private static bool s_initialized;

    private static bool IsEnabled
    {
        get
        {
            if (s_initialized)
            {
                return s_enabled;
            }
            // Set before the lists load, because ParseDeviceList reads IsEnabled; with this flag
            // set that read returns s_enabled instead of re-entering this branch.
            s_initialized = true;
            s_enabled = true;
            if (s_enabled)
            {
                LoadIgnoreLists();
            }
            return s_enabled;
        }
    }

    private static readonly System.Collections.Generic.List<Rewired.PidVid> s_ignoreDevices = new System.Collections.Generic.List<Rewired.PidVid>();

    private static readonly System.Collections.Generic.List<Rewired.PidVid> s_ignoreDevicesExcept = new System.Collections.Generic.List<Rewired.PidVid>();

    /// <summary>
    /// Returns true when the device should be ignored. Example: if the except list holds only
    /// vendor 0x1234, product 0x5678, that device gives false and every other device true, apart
    /// from vendor ID 10462.
    /// </summary>
    internal static bool IsIgnoredDevice(ushort vendorId, ushort productId)
    {
        if (!IsEnabled)
        {
            return false;
        }
        int count = s_ignoreDevicesExcept.Count;
        if (count > 0)
        {
            // Vendor ID 10462 is never ignored while the except list is in use.
            if (vendorId == 10462)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                Rewired.PidVid entry = s_ignoreDevicesExcept[i];
                if (entry.productId == productId && entry.vendorId == vendorId)
                {
                    return false;
                }
            }
            return true;
        }
        // Reached only with an empty except list: a device is ignored just when it matches an
        // ignore-list entry.
        count = s_ignoreDevices.Count;
        for (int j = 0; j < count; j++)
        {
            Rewired.PidVid entry = s_ignoreDevices[j];
            if (entry.productId == productId && entry.vendorId == vendorId)
            {
                return true;
            }
        }
        return false;
    }

    internal static void EnsureInitialized()
    {
        _ = IsEnabled;
    }

    internal static void LoadIgnoreLists()
    {
        ParseDeviceList(System.Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES"), s_ignoreDevices);
        ParseDeviceList(System.Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT"), s_ignoreDevicesExcept);
    }

    private static void ParseDeviceList(string value, System.Collections.Generic.List<Rewired.PidVid> list)
    {
        if (!IsEnabled)
        {
            return;
        }
        // Cleared first, so a reload replaces the entries instead of appending to them.
        list.Clear();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        string[] array = value.Split(',');
        if (array.Length == 0)
        {
            return;
        }
        for (int i = 0; i < array.Length; i++)
        {
            string text = array[i];
            // Each entry is normalized by removing "0x" and then every non-hex character, so
            // "0x1234/0x5678" becomes "12345678".
            text = System.Text.RegularExpressions.Regex.Replace(text, "0x", "");
            text = System.Text.RegularExpressions.Regex.Replace(text, "[^a-fA-F0-9]", "");
            // Only entries of exactly eight hex digits are kept; any other entry is skipped
            // silently.
            if (string.IsNullOrEmpty(text) || text.Length != 8)
            {
                continue;
            }
            try
            {
                // Splits the eight digits into two four-digit hex numbers and passes the last four
                // as the first PidVid argument; "12345678" passes 0x5678, then 0x1234.
                Rewired.PidVid item = new Rewired.PidVid(ushort.Parse(text.Substring(4, 4), System.Globalization.NumberStyles.AllowHexSpecifier), ushort.Parse(text.Substring(0, 4), System.Globalization.NumberStyles.AllowHexSpecifier));
                list.Add(item);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
