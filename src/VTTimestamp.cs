/// <summary>
/// A point in time as unix seconds.
/// </summary>
public struct VTTimestamp
{
    public VTTimestamp(double seconds) {
        Seconds = seconds;
    }

    public double Seconds { get; private set; }

    public static VTTimestamp Now { get { return new VTTimestamp(UnixTimestamp.Now); } }
}
