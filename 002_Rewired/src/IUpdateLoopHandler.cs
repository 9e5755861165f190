internal interface IUpdateLoopHandler
{
    void Update3();

    void Update2(Rewired.UpdateLoopType p0);

    void Initialize();

    void Shutdown();

    void Reset();

    void Pause();
}
