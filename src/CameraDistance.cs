/// <summary>
/// How far behind the main rider the camera follows.
/// </summary>
public enum CameraDistance
{
    Me,
    Near,
    Far
}
