using System;
using UnityEngine;

/// <summary>
/// Holds the settings the host sent.
/// </summary>
public class SettingsController : MonoBehaviour
{
    public const int MinMapZoom = 1;
    public const int MaxMapZoom = 5;

    public Settings Settings { get; set; } = new Settings();

    public void MapZoomIn() {
        Settings.mapZoom = Math.Min(Settings.mapZoom + 1, MaxMapZoom);
    }

    public void MapZoomOut() {
        Settings.mapZoom = Math.Max(Settings.mapZoom - 1, MinMapZoom);
    }

    public void UpdateMapType(int mapType) {
        Settings.mapType = mapType;
    }

    /// <summary>
    /// The AR camera follows the new distance from its next frame.
    /// </summary>
    public void UpdateCameraDistance(int cameraDistance) {
        Settings.cameraDistance = cameraDistance;
    }
}
