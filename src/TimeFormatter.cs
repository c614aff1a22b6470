using System;

/// <summary>
/// Formats times given in seconds.
/// </summary>
public static class TimeFormatter
{
    /// <summary>
    /// The time in the layout; tenths are cut, not rounded.
    /// </summary>
    public static string Format(double seconds, TimeFormat format)
    {
        var time = TimeSpan.FromSeconds(seconds);
        var hours = (int)time.TotalHours;
        if (format == TimeFormat.Style1)
            return string.Format("{0}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds);

        var tenths = time.Milliseconds / 100;
        return hours > 0
            ? string.Format("{0}:{1:00}:{2:00}.{3}", hours, time.Minutes, time.Seconds, tenths)
            : string.Format("{0}:{1:00}.{2}", time.Minutes, time.Seconds, tenths);
    }
}
