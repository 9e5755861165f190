/// <summary>
/// The force-feedback effects a device supports; every flag starts false and EffectCount starts
/// at 0.
/// </summary>
internal class FeatureFlags {
    public int EffectCount;
    public bool HasSine;
    public bool HasConstant;
    public bool HasSquare;
    public bool HasTriangle;
    public bool HasSawUp;
    public bool HasSawDown;
    public bool HasRamp;
    public bool HasSpring;
    public bool HasFriction;
    public bool HasDamper;
    public bool HasInertia;
    public bool HasCustom;
    public bool HasGain;
    public bool HasAutocenter;
    public bool HasRumble;

    public FeatureFlags() {
    }
}
