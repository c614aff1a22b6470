/// <summary>
/// A rider added by the host app that rides at a constant power.
/// </summary>
public class VirtualRider : Rider, IRouteRider
{
    /// <summary>
    /// W
    /// </summary>
    public float Power { get; set; }

    public override void Update() {
        SetCurrentSample(new Sample(SampleType.Power, Power, VTTimestamp.Now));
        base.Update();
    }
}
