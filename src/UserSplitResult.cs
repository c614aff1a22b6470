using System;

/// <summary>
/// One rider's time at a split (s) and rank there.
/// </summary>
[Serializable]
public class UserSplitResult
{
    public int userId;
    public string name;
    public double time;
    public int position;
    public string country;

    public UserSplitResult()
    {
    }

    public UserSplitResult(int userId, string name, double time, int position, string country)
    {
        this.userId = userId;
        this.name = name;
        this.time = time;
        this.position = position;
        this.country = country;
    }
}
