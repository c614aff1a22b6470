using System;
using UnityEngine.UI;

/// <summary>
/// The view of one rider's result: rank, name, time, gap to the best, avatar and row background.
/// </summary>
[Serializable]
public class Result
{
    public Text userRank;
    public Text userName;
    public Text userTime;
    public Text userTimeDifference;
    public Image avatarBackground;
    public Image userAvatar;
    public Image background;
}
