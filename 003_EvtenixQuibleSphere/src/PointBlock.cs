/*
 * A pickup block with no behavior beyond what PickupBlock provides.
 */
namespace Evtenix.QuibleSphere
{
    internal class PointBlock : PickupBlock
    {
    }
}
