/*
 * Maps a HID usage page and usage ID to a display name, using one dictionary per page. The shared
 * instance is built from one hard-coded Generic Desktop page (0x01), while the public constructor
 * accepts other tables.
 */
using System.Collections.Generic;

internal sealed class UsageNameTable {

    private static UsageNameTable _instance = null;
    public static UsageNameTable Instance {
        get {
            // The table is built on the first read, and later reads return that same instance.
            if(_instance == null) _instance = new UsageNameTable(GetLookupTables());
            return _instance;
        }
    }

    private UsagePageEntry[] lookupTables;

    public UsageNameTable(UsagePageEntry[] lookupTables) {
        this.lookupTables = lookupTables;
    }

    /// <summary>
    /// Pages are scanned in order, and the search stops at the first page that matches. Example:
    /// page 0x01 with ID 0x30 gives "X"; page 0x01 with ID 0x50 is not in that page and gives the
    /// decimal "80"; page 0x02 with ID 0x30 matches no page and gives "Unknown usage: 0x30".
    /// </summary>
    public string GetUsageName(uint usagePage, uint usageID) {
        for(int i = 0; i < lookupTables.Length; i++) {
            if(lookupTables[i].UsagePage != usagePage) continue;
            string name;
            if(!lookupTables[i].Usages.TryGetValue(usageID, out name)) return usageID.ToString();
            return lookupTables[i].Usages[usageID];
        }
        return "Unknown usage: 0x" + usageID.ToString("x");
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so each usage ID can appear only once per page; IDs
    /// left out fall back to the decimal form in GetUsageName.
    /// </summary>
    private static UsagePageEntry[] GetLookupTables() {
        UsagePageEntry[] lookupTables = new UsagePageEntry[1];

        UsagePageEntry genericDesktop = new UsagePageEntry();
        genericDesktop.UsagePage = 0x01;
        genericDesktop.Name = "Generic Desktop";

        Dictionary<uint, string> entries = new Dictionary<uint, string>();
        entries.Add(0x00, "Undefined");
        entries.Add(0x01, "Pointer");
        entries.Add(0x02, "Mouse");
        entries.Add(0x03, "Reserved");
        entries.Add(0x04, "Joystick");
        entries.Add(0x05, "Game Pad");
        entries.Add(0x06, "Keyboard");
        entries.Add(0x07, "Keypad");
        entries.Add(0x08, "Multi-axis Controller");

        entries.Add(0x30, "X");
        entries.Add(0x31, "Y");
        entries.Add(0x32, "Z");
        entries.Add(0x33, "Rx");
        entries.Add(0x34, "Ry");
        entries.Add(0x35, "Rz");
        entries.Add(0x36, "Slider");
        entries.Add(0x37, "Dial");
        entries.Add(0x38, "Wheel");
        entries.Add(0x39, "Hat Switch");
        entries.Add(0x3A, "Counted Buffer");
        entries.Add(0x3B, "Byte Count");
        entries.Add(0x3C, "Motion Wakeup");

        entries.Add(0x40, "Vx");
        entries.Add(0x41, "Vy");
        entries.Add(0x42, "Vz");
        entries.Add(0x43, "Vbrx");
        entries.Add(0x44, "Vbry");
        entries.Add(0x45, "Vbrz");
        entries.Add(0x46, "Vno");

        entries.Add(0x80, "System Control");
        entries.Add(0x81, "System Power Down");
        entries.Add(0x82, "System Sleep");
        entries.Add(0x83, "System Wake Up");
        entries.Add(0x84, "System Context Menu");
        entries.Add(0x85, "System Main Menu");
        entries.Add(0x86, "System App Menu");
        entries.Add(0x87, "System Menu Help");
        entries.Add(0x88, "System Menu Exit");
        entries.Add(0x89, "System Menu Select");
        entries.Add(0x8A, "System Menu Right");
        entries.Add(0x8B, "System Menu Left");
        entries.Add(0x8C, "System Menu Up");
        entries.Add(0x8D, "System Menu Down");

        entries.Add(0x90, "D-pad Up");
        entries.Add(0x91, "D-pad Down");
        entries.Add(0x92, "D-pad Right");
        entries.Add(0x93, "D-pad Left");

        genericDesktop.Usages = entries;

        lookupTables[0] = genericDesktop;

        return lookupTables;
    }

}

/// <summary>
/// One usage page: its numeric page, a display name and a map from usage ID to usage name;
/// GetUsageName reads only UsagePage and Usages.
/// </summary>
internal class UsagePageEntry {
    public uint UsagePage;
    public string Name;
    public Dictionary<uint, string> Usages;
}
