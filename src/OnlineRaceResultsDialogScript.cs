/*
 * Shows the results of an online race: the fastest finisher in a leader row, the following results
 * below it (cut to the last entries when there are too many), and the local rider's own row.
 * AddResults fills the dialog once and subscribes to the network controller's split updates.
 * SplitDataChanged then merges each new final-split list with the local rider's result, re-sorts
 * it by time and hands off to UpdateResults, which reuses existing rows and appends new ones.
 * GetResults picks the rows in both paths, and Destroy resets the base flag and unsubscribes.
 */
using System;
using Assets.Scripts.Messaging;
using Assets.Scripts.Network;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;

/// <summary>
/// Holds all results for the Online Race dialog
/// </summary>
public class OnlineRaceResultsDialogScript : BaseResultsDialogScript
{
    public MessagingController messagingController;

    /// <summary>
    /// Built in AddResults from the rider and finish time; SplitDataChanged adds it to any incoming
    /// list that lacks its user id, so the local rider counts in every ranking.
    /// </summary>
    private UserSplitResult mainRiderResult;

    /// <summary>
    /// True once a leader row exists, either the fastest result from AddResults or the local rider
    /// from SplitDataChanged; GetResults then skips the first entry so the leader is not listed
    /// twice.
    /// </summary>
    private bool leaderAdded;
    
    private OnlineRaceNetworkController OnlineRaceController
    {
        // The as cast gives null when the network controller is of another type, which Destroy
        // checks before unsubscribing.
        get { return messagingController.NetworkController as OnlineRaceNetworkController; }
    }

    public override void AddResults(RealRider rider, double userFinishTime)
    {
        // Final split results are fetched only once; later updates, from now on, arrive through
        // SplitDataChanged.
        if (allResults == null)
        {
            allResults = OnlineRaceController.GetSplitResults(trainingController.Splits.Length - 1);
            OnlineRaceController.onSplitDataChanged += SplitDataChanged;
        }

        if(dialogSet)
            return;

        // Sorted ascending by time so allResults[0] is the fastest, which ShouldInitializeResults
        // uses for the best time and CreateResult below shows as the leader row.
        allResults.Sort((a, b) => a.time.CompareTo(b.time));

        double bestTime;
        if (!ShouldInitializeResults(userFinishTime, out bestTime))
            return;

        mainRiderResult = GetUserResult(rider, userFinishTime, bestTime, allResults, true);

        if (allResults.Count > 0)
        {
            // Order 1 gives the leader the odd-row opacity, while the rows from CreateResults
            // start at order 0.
            CreateResult(allResults.FirstOrDefault(), bestTime, 1);
            leaderAdded = true;

            var results = GetResults(mainRiderResult);

            CreateResults(results);

            // One extra row for the leader added above; with no other results the panel keeps only
            // header and footer height.
            SetPanelHeight(results.Count+1);
        }
        else
            SetPanelHeight(0);

        SetUserResult(result, mainRiderResult, bestTime);
        dialogSet = true;
    }

    private void SplitDataChanged(int splitIndex, List<UserSplitResult> results)
    {
        if(splitIndex != trainingController.Splits.Length -1)
            return;

        // Matched by user id, so the local result is added only when the incoming list doesn't
        // already hold it.
        if (!results.Any(r => r.userId == mainRiderResult.userId))
        {
            results.Add(mainRiderResult);
        }

        allResults = results.OrderBy(r => r.time).ToList();

        // When no leader row was made in AddResults, the local rider becomes the leader, with its
        // own time as the best time.
        if (!leaderAdded)
        {
            CreateResult(mainRiderResult, mainRiderResult.time, 1);
            leaderAdded = true;
        }

        UpdateResults();
    }

    private void UpdateResults()
    {
        // Child 0 is never touched below; rows from index 1 upward are refreshed in place while
        // they exist, and further results get new rows.
        var resultsCount = resultsCanvas.transform.childCount;

        var results = GetResults(null);

        for (var i = 1; i <= results.Count; i++)
        {
            if (i < resultsCount)
            {
                var script = resultsCanvas.transform.GetChild(i).GetComponent<ResultScript>();
                var result = results[i - 1];
                // Ranks are recomputed against the full sorted list, so a result keeps its overall
                // place even though only some rows are shown.
                result.position = SplitPositionHelper.GetSplitRank(result.time, allResults, true);
                SetUserResult(script.result, result, allResults[0].time);
            }
            else
            {
                var result = results[i - 1];
                result.position = SplitPositionHelper.GetSplitRank(result.time, allResults, true);
                CreateResult(result, allResults[0].time, i - 1);
            }            
        }

        SetPanelHeight(resultsCanvas.transform.childCount);
    }

    private void CreateResults(List<UserSplitResult> results)
    {
        // Add yourself when initializing the results, so there is an update every time.
        var resultList = new List<UserSplitResult>(allResults);
        // The local result is merged into a copy, so ranks and the best time count it without
        // changing allResults.
        resultList.Add(mainRiderResult);

        resultList = resultList.OrderBy(r => r.time).ToList();
        
        for (var i = 0; i < results.Count; i++)
        {
            var result = results[i];
            result.position = SplitPositionHelper.GetSplitRank(result.time, resultList, true);
            CreateResult(result, resultList[0].time, i);
        }
    }

    private void RemoveResults(int resultsToRemove)
    {
        // Starts at 1, so child 0 stays and the resultsToRemove children after it are destroyed.
        for (int i = 1; i < resultsToRemove+1; i++)
        {
            Destroy(resultsCanvas.transform.GetChild(i).gameObject);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        if (OnlineRaceController != null)
        {
            OnlineRaceController.onSplitDataChanged -= SplitDataChanged;
        }
    }
    protected override List<UserSplitResult> GetResults(UserSplitResult userResult)
    {
        // && binds tighter than ||, so the cut applies above 2 results on a phone and above 4
        // otherwise. Example: 6 results on a non-phone give skip = 6 - 5 + 1 = 2, returning the
        // last 4, which with the leader row fill the 5-row limit.
        if (UIUtils.IsPhone && allResults.Count > phoneMaxResults - 1 || allResults.Count > maxResults - 1)
        {
            var skip = allResults.Count - (UIUtils.IsPhone ? phoneMaxResults : maxResults) + 1;
            return allResults.Skip(skip).ToList();
        }

        return allResults.Skip(leaderAdded ? 1 : 0).ToList();
    }
}
