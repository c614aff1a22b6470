using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Road signs along an AR route: one each kilometre and one at the finish, each shown only while it is
/// within 500 m ahead of the camera. The sign models are the renderer's; these are their places.
/// </summary>
public class RoadSignController : MonoBehaviour
{
    private const float SignInterval = 1000f; //m
    private const float ViewDistance = 500f; //m

    private RouteTrainingController controller;
    private readonly List<KeyValuePair<float, GameObject>> signs = new List<KeyValuePair<float, GameObject>>();

    public void Initialize(RouteTrainingController controller) {
        this.controller = controller;
        Route route = controller.Route;
        for (float distance = SignInterval; distance < route.Length; distance += SignInterval)
            AddSign(route, distance, $"Sign {distance / SignInterval:0} km");
        AddSign(route, route.Length, "Sign finish");
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    private void AddSign(Route route, float distance, string name) {
        GameObject sign = new GameObject(name);
        sign.transform.SetParent(transform);
        float frame = route.GetFrameForDistance(distance);
        sign.transform.SetPositionAndRotation(route.GetCameraPosition(frame, route.filteredCameraPositions), route.GetCameraRotation(frame));
        sign.SetActive(false);
        signs.Add(new KeyValuePair<float, GameObject>(distance, sign));
    }

    private void Update() {
        if (controller == null || controller.Route == null)
            return;
        float cameraDistance = controller.Route.GetDistanceForFrame(controller.CameraFrame);
        foreach (var sign in signs)
            sign.Value.SetActive(sign.Key >= cameraDistance && sign.Key <= cameraDistance + ViewDistance);
    }
}
