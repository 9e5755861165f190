using System;

/// <summary>
/// One value taken from a HID value queue. The queue hands over a reference the caller owns, so
/// each loaded value must be released.
/// </summary>
internal struct HidElementValue
{
    private IntPtr valueRef;
    private uint cookie;
    private int integerValue;

    /// <summary>
    /// The cookie of the element the value belongs to.
    /// </summary>
    public uint Cookie
    {
        get { return cookie; }
    }

    public int IntegerValue
    {
        get { return integerValue; }
    }

    public void Load(IntPtr valueRef)
    {
        this.valueRef = valueRef;
        cookie = HidNative.GetElementCookie(HidNative.IOHIDValueGetElement(valueRef));
        integerValue = (int)HidNative.IOHIDValueGetIntegerValue(valueRef);
    }

    public void Release()
    {
        if (valueRef == IntPtr.Zero) return;
        CoreFoundationNative.CFRelease(valueRef);
        valueRef = IntPtr.Zero;
    }
}
