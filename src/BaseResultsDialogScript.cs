using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the results of the race, i.e users times and position
/// </summary>
public abstract class BaseResultsDialogScript : PartiallyModalDialogScript
{
    /// <summary>
    /// Row and panel heights in canvas units; SetPanelHeight sums them, so 3 rows give 3*44 + 35 +
    /// 45 = 212.
    /// </summary>
    private const int resultHeight = 44;
    private const int footerHeight = 45;
    private const int headerHeight = 35;

    /// <summary>
    /// Row caps for the results list: five rows normally, three on a phone.
    /// </summary>
    protected const int maxResults = 5;
    protected const int phoneMaxResults = 3;

    /// <summary>
    /// The layout used for displaying the results.
    /// </summary>
    public VerticalLayoutGroup layout;

    /// <summary>
    /// The canvas used for drawing results, it holds the user canvas
    /// which is not destroyed and the results by the user.
    /// </summary>
    public Canvas resultsCanvas;

    /// <summary>
    /// The panel added behind results
    /// </summary>
    public RectTransform panel;

    /// <summary>
    /// The result holder of this very user
    /// </summary>
    public Result result;

    /// <summary>
    /// The train controller holding info on splits and time
    /// </summary>
    public RouteTrainingController trainingController;

    /// <summary>
    /// The prefab used for creating results
    /// </summary>
    public GameObject resultPrefab;

    /// <summary>
    /// Results of other riders, kept sorted fastest first; index 0 is taken as the best time.
    /// </summary>
    protected List<UserSplitResult> allResults;

    /// <summary>
    /// Indicates whether the dialog has been set or not
    /// </summary>
    protected bool dialogSet;


    protected virtual void Start()
    {
        // Started by name so it can be stopped by name; the canvas only becomes visible when Show
        // finishes.
        StartCoroutine("Show");

        if (UIUtils.IsPhone)
            layout.spacing = 20;
    }

    /// <summary>
    /// Enables the results canvas after a short delay.
    /// </summary>
    private IEnumerator Show()
    {
        // The results canvas stays hidden for five seconds after Start.
        yield return new WaitForSeconds(5f);
        GetComponent<Canvas>().enabled = true;
    }

    /// <summary>
    /// Initializes train results on the canvas.
    /// </summary>
    /// <param name="rider">The rider.</param>
    /// <param name="userFinishTime">The user finish time.</param>
    public abstract void AddResults(RealRider rider, double userFinishTime);

    protected void SetUserResult(Result view, UserSplitResult result, double bestTime)
    {
        // A positive position prints as "3.", a zero or negative one prints its absolute value
        // followed by "+", so -2 shows as "2+".
        view.userRank.text = string.Format("{0}{1}", Mathf.Abs(result.position), result.position > 0 ? "." : "+");
        view.userName.text = string.Format("{0}", result.name);
        view.userTime.text = string.Format("{0}", TimeFormatter.Format(result.time, TimeFormat.Style13));

        // The leader gets no gap label; everyone else shows "+" and the time behind bestTime.
        if (result.position == 1)
        {
            view.userTimeDifference.gameObject.SetActive(false);
        }
        else
        {
            view.userTimeDifference.text = string.Format("+{0}",
                TimeFormatter.Format(result.time - bestTime, TimeFormat.Style13));
        }

        // Colour cycles through the rider palette by absolute rank, so ranks one palette length
        // apart share a colour.
        view.avatarBackground.color = VTColor.RiderColors[Mathf.Abs(result.position) % VTColor.RiderColors.Length];

        LoadAvatar(result.userId, view.userAvatar);
    }

    protected UserSplitResult GetUserResult(RealRider rider, double userTime, double bestTime, List<UserSplitResult> results,
        bool onlineRace = false)
    {
        // With no stored results the rider is ranked first.
        return results != null && results.Count > 0
            ? new UserSplitResult(rider.UserID, rider.Name, userTime,
                SplitPositionHelper.GetSplitRank(userTime, results, onlineRace), rider.Country)
            : new UserSplitResult(rider.UserID, rider.Name, userTime, 1, rider.Country);
    }

    protected void SetPanelHeight(int resultsCount)
    {
        var size = panel.sizeDelta;
        // Header and footer are added even when resultsCount is zero, so an empty panel is still
        // 80 high.
        size.y = resultsCount * resultHeight + headerHeight + footerHeight; // 35 = size of header ; 45 size of footer
        panel.sizeDelta = size;
    }

    protected abstract List<UserSplitResult> GetResults(UserSplitResult userResult);

    /// <summary>
    /// Returns false once the dialog is set, so results are built only once; bestTime is the faster
    /// of the finish time and the first stored result.
    /// </summary>
    protected bool ShouldInitializeResults(double userFinishTime, out double bestTime)
    {
        bestTime = double.MaxValue;

        if (dialogSet)
        {
            return false;
        }

        // Relies on allResults being sorted ascending by time before this call.
        if (allResults != null && allResults.Count > 0)
            bestTime = Math.Min(userFinishTime, allResults[0].time);
        else
        {
            bestTime = userFinishTime;
        }

        return true;
    }

    protected void CreateResult(UserSplitResult result, double bestTime, int order)
    {
        if (result == null)
            return;

        var go = Instantiate(resultPrefab, resultsCanvas.transform);
        var script = go.GetComponent<ResultScript>();
        SetUserResult(script.result, result, bestTime);

        var color = script.result.background.color;
        // Alternates row opacity by order so neighbouring rows differ.
        color.a = order % 2 == 0 ? VTColor.LightItemOpacity : VTColor.DarkItemOpacity;
        script.result.background.color = color;
    }

    /// <summary>
    /// Loads the avatars.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="avatar">The image the avatar will be set on</param>
    private void LoadAvatar(int userId, Image avatar)
    {
        // When the download yields no texture the avatar image is hidden instead of left showing
        // an old sprite.
        StartCoroutine(DownloadManager.LoadAvatarCoroutine(DownloadManager.GetAvatarUrl(userId), delegate(Texture2D texture, string error)
        {
            if (texture)
            {
                avatar.gameObject.SetActive(true);
                avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
            else
            {
                avatar.gameObject.SetActive(false);
            }
        }, 1));
    }

    public virtual void Destroy()
    {
        // Clearing the flag lets the next AddResults build the dialog again.
        dialogSet = false;
    }
}
