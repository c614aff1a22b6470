/// <summary>
/// A rider that rides at the power the controller sets, to pace the main rider.
/// </summary>
public class GhostRider : Rider, IRouteRider
{
}
