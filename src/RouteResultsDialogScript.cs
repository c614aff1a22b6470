/*
 * Shows route-training results: the stored records for the route merged with the local rider's
 * time, sorted, cut to the row limit and numbered, with the local rider's own row filled
 * separately. Records are copied in Start and again in AddResults if still missing, and AddResults
 * builds rows only once per dialog.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;

/// <summary>
/// Holds all results for the Route Training dialog
/// </summary>
public class RouteResultsDialogScript : BaseResultsDialogScript
{
    protected override void Start()
    {
        allResults = trainingController.Records?.ToList();

        base.Start();
    }

    public override void AddResults(RealRider rider, double userFinishTime)
    {
        if (allResults == null)
            allResults = trainingController.Records?.ToList();

        double bestTime;
        if (!ShouldInitializeResults(userFinishTime, out bestTime))
            return;

        var result = GetUserResult(rider, userFinishTime, bestTime, allResults);

        var results = GetResults(result);
        SetPanelHeight(results.Count);

        for (var i = 0; i < results.Count; i++)
            CreateResult(results[i], bestTime, i);

        SetUserResult(this.result, result, bestTime);
        dialogSet = true;
    }

    protected override List<UserSplitResult> GetResults(UserSplitResult userResult)
    {
        var results = allResults != null && allResults.Count > 0 ? allResults.ToList() : new List<UserSplitResult>();

        results.Add(userResult);

        var i = 0;
        // Example: 7 records on a non-phone keep the 5 fastest of 8 entries; a rider finishing
        // sixth is left out of the list but still fills its own row.
        results = results.OrderBy(r => r.time).Take(UIUtils.IsPhone ? phoneMaxResults : maxResults).ToList();
        // Positions are renumbered 1 to n in sorted order, replacing any ranks the records
        // carried.
        results.ForEach(r => r.position = ++i);

        return results;
    }
}
