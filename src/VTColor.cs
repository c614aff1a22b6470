using UnityEngine;

/// <summary>
/// The game's colours.
/// </summary>
public static class VTColor
{
    /// <summary>
    /// The riders' colours, handed out in this order.
    /// </summary>
    public static readonly Color[] RiderColors = new Color[] {
        new Color(0.90f, 0.16f, 0.16f),
        new Color(0.13f, 0.47f, 0.90f),
        new Color(0.18f, 0.72f, 0.27f),
        new Color(0.98f, 0.75f, 0.10f),
        new Color(0.60f, 0.25f, 0.80f),
        new Color(0.98f, 0.50f, 0.10f),
        new Color(0.10f, 0.75f, 0.80f),
        new Color(0.92f, 0.35f, 0.65f)
    };

    /// <summary>
    /// The alpha of list rows' backgrounds, light and dark rows alternating.
    /// </summary>
    public const float LightItemOpacity = 0.1f;
    public const float DarkItemOpacity = 0.2f;
}
