/// <summary>
/// An updatable, disposable object tied to a device index.
/// </summary>
internal interface IUpdatableDisposable : System.IDisposable
{
    int DeviceIndex
    {
        get;
    }

    void Update();
}
