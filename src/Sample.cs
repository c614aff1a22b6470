/// <summary>
/// One measured value of a rider and when it was taken.
/// </summary>
public class Sample
{
    public Sample(SampleType type, double value, VTTimestamp timestamp) {
        Type = type;
        Value = value;
        Timestamp = timestamp;
    }

    public SampleType Type { get; private set; }

    public double Value { get; private set; }

    public VTTimestamp Timestamp { get; private set; }
}
