using System;
using Assets.Scripts.Utils.Units;

/// <summary>
/// The user's settings, as the host sends them with <c>set_settings</c>.
/// </summary>
[Serializable]
public class Settings
{
    public bool autoPause;
    public int cameraDistance;
    public bool videoSmooth;
    public int graphicsQualityLevel;
    public int unitSystem;
    public int mapType;
    /// <summary>The map's zoom level, from SettingsController.MinMapZoom (the whole route) to MaxMapZoom.</summary>
    public int mapZoom = SettingsController.MinMapZoom;
    public string screenshotsDir;
    public bool secondaryView;

    public CameraDistance CameraDistance { get { return (CameraDistance)cameraDistance; } }

    public UnitSystem UnitSystem { get { return (UnitSystem)unitSystem; } }
}
