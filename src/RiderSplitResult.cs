using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// A row of the splits leaderboard (the component on its prefab): the leader's split time, or another rider's gap
/// to it; the rank shows at the split.
/// </summary>
public class RiderSplitResult : MonoBehaviour
{
    public Result view;

    protected int userId;
    protected int position;
    private bool avatarLoading;

    public bool Leader { get; set; }

    public double LeaderTime { get; set; }

    public UserSplitResult Result { get; private set; }

    /// <summary>
    /// Shows the result; a rider on the route now lends it its colour.
    /// </summary>
    public void SetResult(UserSplitResult result, IRouteRider[] riders)
    {
        Result = result;
        userId = result.userId;
        position = result.position;
        view.userName.text = result.name;
        view.userTime.text = Leader
            ? TimeFormatter.Format(result.time, TimeFormat.Style13)
            : "+" + TimeFormatter.Format(result.time - LeaderTime, TimeFormat.Style13);

        var rider = riders.FirstOrDefault(r => (r is RouteNetRider net ? net.UserID : r.ID) == result.userId);
        view.avatarBackground.color = rider != null ? rider.Color
            : VTColor.RiderColors[Mathf.Abs(position) % VTColor.RiderColors.Length];

        view.userRank.gameObject.SetActive(false);
        if (Leader)
            UpdatePosition();
    }

    /// <summary>
    /// Shows the rank: "3." or, for a negative one, "3+".
    /// </summary>
    public void UpdatePosition()
    {
        view.userRank.text = string.Format("{0}{1}", Mathf.Abs(position), position > 0 ? "." : "+");
        view.userRank.gameObject.SetActive(true);
    }

    /// <summary>
    /// Loads the avatar once; it hides when none comes.
    /// </summary>
    public void LoadAvatar()
    {
        if (avatarLoading)
            return;

        avatarLoading = true;
        StartCoroutine(DownloadManager.LoadAvatarCoroutine(DownloadManager.GetAvatarUrl(userId), (texture, error) =>
        {
            view.userAvatar.gameObject.SetActive(texture);
            if (texture)
                view.userAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }, 1));
    }
}
