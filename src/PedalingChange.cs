/// <summary>
/// What a real rider's pedaling asks of the ride.
/// </summary>
public class PedalingChange
{
    public PedalingChange(PedalingChangeType changeType) {
        ChangeType = changeType;
    }

    public PedalingChangeType ChangeType { get; private set; }
}
