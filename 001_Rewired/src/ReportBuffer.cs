/// <summary>
/// A rumble effect: the strong motor's magnitude sits at offset 16 and the weak motor's at
/// offset 18.
/// </summary>
internal class ReportBuffer : HeaderBuffer {
    public ushort WeakMagnitude {
        set {
            base.Write(value, 18);
        }
    }

    public ushort StrongMagnitude {
        set {
            base.Write(value, 16);
        }
    }

    /// <summary>
    /// The constructor presets the rumble effect type, 80, and id -1, so the upload gets a new id.
    /// </summary>
    public ReportBuffer() {
        this.EffectType = 80;
        this.EffectId = -1;
    }
}
