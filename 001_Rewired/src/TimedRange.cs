/// <summary>
/// Holds a minimum, maximum, baseline and timeout in seconds, all set by its only constructor.
/// </summary>
internal class TimedRange {
    public int Baseline;
    public float TimeoutSeconds;
    public int Minimum = int.MinValue;
    public int Maximum = int.MinValue;

    public TimedRange(int minimum, int maximum, int zero, float timeout) {
        this.Minimum = minimum;
        this.Maximum = maximum;
        this.Baseline = zero;
        this.TimeoutSeconds = timeout;
    }
}
