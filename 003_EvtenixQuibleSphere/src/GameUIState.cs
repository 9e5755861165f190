/*
 * Phases the game UI can be in: idle, start, end, vote.
 */
namespace Evtenix.QuibleSphere
{
    internal enum GameUIState
    {
        Idle,
        Start,
        End,
        Vote
    }
}
