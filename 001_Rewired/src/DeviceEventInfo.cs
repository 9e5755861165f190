/// <summary>
/// Carries four strings describing one device event: its node, subsystem, device type and action.
/// </summary>
internal struct DeviceEventInfo {
    public string Node;
    public string SubSystem;
    public string DeviceType;
    public string Action;

    public DeviceEventInfo(string node, string subSystem, string devType, string action) {
        this.Node = node;
        this.SubSystem = subSystem;
        this.DeviceType = devType;
        this.Action = action;
    }
}
