/// <summary>
/// Lifecycle of an object driven by update loops: start, update per loop, clear per-frame flags,
/// stop, then dispose.
/// </summary>
internal interface IUpdateLoopHandler
{
    void Update();

    void Update(Rewired.UpdateLoopType updateLoop);

    void ClearWasTrueThisFrame();

    void Start();

    void Stop();

    void Dispose();
}
