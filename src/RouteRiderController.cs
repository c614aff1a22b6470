using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places a rider's model on an AR route: at the camera position of the rider's frame, moved to the
/// right by its lane. The model itself is the renderer's.
/// </summary>
public class RouteRiderController : MonoBehaviour
{
    private const float BikeLength = 2f; //m

    /// <summary>Scene-set: the child holding the rider's name Text.</summary>
    public GameObject nameGameObject;
    public bool showTitle;
    public LayerMask titleLayerMask;

    public float Lane;
    public float LaneWidth;
    public float LaneChangeVector;
    public float LaneCamera;

    private Route route;

    public IRouteRider Rider { get; set; }

    /// <summary>
    /// The lane offset from the other rider that clears it: 1 while both are within a bike length on
    /// the route and less than a lane apart (a rider one lane aside, give or take rounding, keeps its
    /// place), else 0.
    /// </summary>
    public float GetCollisionParameter(RouteRiderController other) {
        bool near = Mathf.Abs(Rider.RouteDistance - other.Rider.RouteDistance) < BikeLength;
        return near && Mathf.Abs(Lane - other.Lane) < 1.001f ? 1f : 0f;
    }

    private void Update() {
        if (route == null)
            route = FindObjectOfType<Route>();
        if (Rider == null || route == null)
            return;
        float frame = route.GetFrameForDistance(Rider.RouteDistance);
        Quaternion rotation = route.GetCameraRotation(frame);
        Vector3 position = route.GetCameraPosition(frame, route.filteredCameraPositions)
            + rotation * (Vector3.right * ((Lane * LaneWidth + LaneCamera) * route.scale));
        transform.SetPositionAndRotation(position, rotation);

        if (nameGameObject != null) {
            nameGameObject.SetActive(showTitle);
            if (showTitle)
                nameGameObject.GetComponentInChildren<Text>().text = Rider.Name;
        }
    }
}
