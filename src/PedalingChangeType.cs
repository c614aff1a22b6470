/// <summary>
/// What RealRider raises from pedaling: pausing, resuming or stopping the ride.
/// </summary>
public enum PedalingChangeType
{
    AutoPause,
    AutoResume,
    AutoStop
}
