using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Messaging.Data;

/// <summary>
/// The route ridden: its height profile, which video frame shows which distance, and for AR routes
/// the recorded camera of each video frame (set by the route's scene).
/// </summary>
public class Route : MonoBehaviour
{
    /// <summary>Video frames before the camera data's first frame.</summary>
    public float frameOffset = 0f;
    /// <summary>World units per metre.</summary>
    public float scale = 1f;
    /// <summary>Height of the camera above the road (world units).</summary>
    public float routeYOffset = 0f;
    /// <summary>Camera position of each video frame.</summary>
    public Vector3[] cameraPositions;
    /// <summary>Smoothed camera positions, which the road follows.</summary>
    public Vector3[] filteredCameraPositions;
    /// <summary>Camera rotation of each video frame (Euler angles).</summary>
    public Vector3[] cameraRotations;
    /// <summary>Vertical field of view of each video frame (degrees).</summary>
    public float[] cameraFieldOfView;

    public string title;

    private float[] distances = new float[0];
    private float[] altitudes = new float[0];
    private float[] videoFrames = new float[0];
    private float[] videoDistances = new float[0];

    public int ID { get; private set; }

    public float VideoFps { get; private set; }

    /// <summary>Metres, the last profile point's distance.</summary>
    public float Length { get { return distances.Length > 0 ? distances[distances.Length - 1] : 0; } }

    /// <summary>%, from the first to the last profile point.</summary>
    public float AverageSlope { get; private set; }

    /// <summary>%, of the steepest profile segment.</summary>
    public float MaxSlope { get; private set; }

    public bool IsAR { get { return cameraPositions != null && cameraPositions.Length > 0; } }

    public void LoadRouteData(SetRouteData data)
    {
        ID = data.routeId;
        title = data.title;
        VideoFps = data.videoFps;
        distances = data.points.Select(p => p.distance).ToArray();
        altitudes = data.points.Select(p => p.altitude).ToArray();
        videoFrames = (data.videoPoints ?? new VideoPoint[0]).Select(p => (float)p.frame).ToArray();
        videoDistances = (data.videoPoints ?? new VideoPoint[0]).Select(p => p.distance).ToArray();

        AverageSlope = Length > 0 ? (altitudes[altitudes.Length - 1] - altitudes[0]) / Length * 100 : 0;
        MaxSlope = distances.Length > 1 ? Enumerable.Range(1, distances.Length - 1).Max(SegmentSlope) : 0;
    }

    /// <summary>%, of the profile segment holding the distance; 0 off the profile.</summary>
    public float GetSlope(float distance)
    {
        if (distances.Length < 2 || distance < distances[0] || distance > Length)
            return 0;
        int i = Array.BinarySearch(distances, distance);
        return SegmentSlope(i >= 0 ? Math.Min(i + 1, distances.Length - 1) : ~i);
    }

    /// <summary>Metres, interpolated on the profile.</summary>
    public float GetAltitude(float distance)
    {
        return Interpolate(distances, altitudes, distance);
    }

    public float GetDistanceForFrame(float frame)
    {
        return Interpolate(videoFrames, videoDistances, frame);
    }

    public float GetFrameForDistance(float distance)
    {
        return Interpolate(videoDistances, videoFrames, distance);
    }

    /// <summary>m/s at which the video covers the route between the two frames.</summary>
    public float AverageVideoSpeed(float frame0, float frame1)
    {
        if (frame1 == frame0)
            return 0;
        return (GetDistanceForFrame(frame1) - GetDistanceForFrame(frame0)) / ((frame1 - frame0) / VideoFps);
    }

    public Quaternion GetCameraRotation(float frame)
    {
        int i0, i1;
        float t = Neighbours(frame, cameraRotations.Length, out i0, out i1);
        return Quaternion.Slerp(Quaternion.Euler(cameraRotations[i0]), Quaternion.Euler(cameraRotations[i1]), t);
    }

    public Vector3 GetCameraPosition(float frame, Vector3[] positions)
    {
        int i0, i1;
        float t = Neighbours(frame, positions.Length, out i0, out i1);
        return Vector3.Lerp(positions[i0], positions[i1], t);
    }

    /// <summary>Puts the transform where the recorded camera was at the frame.</summary>
    public void SetCameraTransform(float frame, Transform transform)
    {
        transform.SetPositionAndRotation(GetCameraPosition(frame, cameraPositions), GetCameraRotation(frame));
    }

    /// <summary>Gives the camera the frame's field of view: interpolated, or the nearest frame's.</summary>
    public void SetCameraProjection(float frame, Camera camera, bool interpolate)
    {
        int i0, i1;
        float t = Neighbours(frame, cameraFieldOfView.Length, out i0, out i1);
        camera.fieldOfView = interpolate
            ? Mathf.Lerp(cameraFieldOfView[i0], cameraFieldOfView[i1], t)
            : cameraFieldOfView[t < 0.5f ? i0 : i1];
    }

    private float SegmentSlope(int i)
    {
        return (altitudes[i] - altitudes[i - 1]) / (distances[i] - distances[i - 1]) * 100;
    }

    /// <summary>Linear interpolation through ascending <paramref name="xs"/>, held at the ends; 0 with no points.</summary>
    private static float Interpolate(float[] xs, float[] ys, float x)
    {
        if (xs.Length == 0)
            return 0;
        int i = Array.BinarySearch(xs, x);
        if (i >= 0)
            return ys[i];
        i = ~i;
        if (i == 0)
            return ys[0];
        if (i == xs.Length)
            return ys[i - 1];
        return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
    }

    /// <summary>The per-frame entries around the frame (clamped to the data) and the weight of the second.</summary>
    private static float Neighbours(float frame, int count, out int i0, out int i1)
    {
        frame = Mathf.Clamp(frame, 0, count - 1);
        i0 = (int)frame;
        i1 = Math.Min(i0 + 1, count - 1);
        return frame - i0;
    }
}
