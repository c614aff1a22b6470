/// <summary>
/// A real rider on a route.
/// </summary>
public class RouteRealRider : RealRider, IRouteRider
{
    /// <summary>
    /// The uphill slope is scaled by the reality level, as the trainer's is; downhill is unchanged.
    /// </summary>
    protected override float GetSlope() {
        float slope = base.GetSlope();
        return slope > 0 ? slope * RealityLevel * 0.01f : slope;
    }
}
