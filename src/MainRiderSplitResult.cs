using System;
using UnityEngine;

/// <summary>
/// The main rider's row of the splits leaderboard: its gap to the leader, and its rank at the split.
/// </summary>
public class MainRiderSplitResult : RiderSplitResult
{
    public void Init(string name, Color color, int id)
    {
        userId = id;
        view.userName.text = name;
        view.avatarBackground.color = color;
        view.userRank.gameObject.SetActive(false);
    }

    /// <summary>
    /// The gap to the leader (negative: ahead of it) and the rank the time has now.
    /// </summary>
    public void UpdateTime(double diff, int position)
    {
        this.position = position;
        view.userTime.text = (diff < 0 ? "-" : "+") + TimeFormatter.Format(Math.Abs(diff), TimeFormat.Style13);
    }

    public void ShowPosition()
    {
        UpdatePosition();
    }
}
