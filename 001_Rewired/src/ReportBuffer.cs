/// <summary>
/// Sequence sits at offset 16 and Checksum at offset 18, before the header is complete.
/// </summary>
internal class ReportBuffer : HeaderBuffer {
    public ushort Checksum {
        set {
            base.Write(value, 18);
        }
    }

    public ushort Sequence {
        set {
            base.Write(value, 16);
        }
    }

    /// <summary>
    /// The constructor presets Kind 80 and Index -1 for every new buffer.
    /// </summary>
    public ReportBuffer() {
        this.Kind = 80;
        this.Index = -1;
    }
}
