using Rewired.Utils.Classes.Data;

/// <summary>
/// Fixed-size request buffer sized by HidNativeInterop.IoctlRequest.StructSize, with Kind at offset
/// 0 and Index at offset 2.
/// </summary>
internal class HeaderBuffer : NativeBuffer {
    public ushort Kind {
        set {
            base.Write(value, 0);
        }
    }

    public short Index {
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
