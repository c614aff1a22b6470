/// <summary>
/// The layouts of a time: Style1 = h:mm:ss; Style13 = m:ss.f, h:mm:ss.f from an hour.
/// </summary>
public enum TimeFormat
{
    Style1,
    Style13
}
