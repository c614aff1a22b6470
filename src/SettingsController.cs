using UnityEngine;

/// <summary>
/// Holds the settings the host sent.
/// </summary>
public class SettingsController : MonoBehaviour
{
    public Settings Settings { get; set; } = new Settings();
}
