using UnityEngine;

/// <summary>
/// A rider that rides a route: what the controller and the splits read of every kind.
/// </summary>
public interface IRouteRider
{
    int ID { get; }
    string Name { get; }
    Color Color { get; }
    float RouteDistance { get; }
    float Speed { get; }
    bool IsAtFinish { get; }
    Training Training { get; }
}
