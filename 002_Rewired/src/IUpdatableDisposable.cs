/// <summary>
/// An updatable, disposable object with a motor count.
/// </summary>
internal interface IUpdatableDisposable : System.IDisposable
{
    int MotorCount
    {
        get;
    }

    void Update();
}
