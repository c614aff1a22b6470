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

    public CameraDistance CameraDistance { get { return (CameraDistance)cameraDistance; } }

    public UnitSystem UnitSystem { get { return (UnitSystem)unitSystem; } }
}
