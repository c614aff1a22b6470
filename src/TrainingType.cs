/// <summary>
/// What kind of ride an activity records.
/// </summary>
public enum TrainingType
{
    Route,
    OnlineRace
}
