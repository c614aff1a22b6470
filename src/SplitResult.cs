using System;

/// <summary>
/// The results at a split, which lies at <see cref="distance"/> metres of the route.
/// </summary>
[Serializable]
public class SplitResult
{
    public float distance;
    public UserSplitResult[] results;
}
