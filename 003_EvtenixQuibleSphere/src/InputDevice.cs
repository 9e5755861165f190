/*
 * Mouse shares Keyboard's value, so the two are indistinguishable at runtime.
 */
namespace Evtenix.QuibleSphere
{
    internal enum InputDevice
    {
        Keyboard,
        Controller,
        Mouse = Keyboard
    }
}
