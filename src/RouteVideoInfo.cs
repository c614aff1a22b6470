using System;

/// <summary>
/// Route video metadata kept in the MP4's moov/udta/rvin box: the original video size and the
/// optical-flow displacement.
/// </summary>
[Serializable]
public class RouteVideoInfo
{
    public int ow;
    public int oh;
    public float di;
}
