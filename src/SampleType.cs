/// <summary>
/// Which measurement a Sample holds; network riders set Power and Cadence.
/// </summary>
public enum SampleType
{
    Power,
    Cadence,
    Speed,
    HeartRate
}
