/*
 * Contract for game entities that are initialized, then later stopped.
 */
namespace Evtenix.QuibleSphere
{
    internal interface IGameEntity
    {
        void Initialize();
        void Stop();
    }
}
