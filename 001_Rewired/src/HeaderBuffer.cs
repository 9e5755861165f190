using Rewired.Utils.Classes.Data;

/// <summary>
/// Fixed-size request buffer sized by HidNativeInterop.IoctlRequest.StructSize, with the effect
/// type at offset 0 and the effect id at offset 2.
/// </summary>
internal class HeaderBuffer : NativeBuffer {
    public ushort EffectType {
        set {
            base.Write(value, 0);
        }
    }

    public short EffectId {
        get {
            return base.ReadShort(2);
        }
        set {
            base.Write(value, 2);
        }
    }

    public HeaderBuffer() : base(HidNativeInterop.IoctlRequest.StructSize) {
    }
}
