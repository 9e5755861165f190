/*
 * Kinds of collectible pickup: a point, a jump powerup, a key.
 */
namespace Evtenix.QuibleSphere
{
    internal enum PickupType
    {
        Point,
        JumpPowerup,
        Key
    }
}
