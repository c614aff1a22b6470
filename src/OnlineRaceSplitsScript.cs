/*
 * Fills the base splits panel from the network controller. SetSplitResults takes the room's list
 * for the current split. AddResults builds a leader row, the main rider's row and further rider
 * rows. UpdateResults then refreshes the main rider's gap and rank from the race time. A
 * split-data event for the current split clears resultsAdded, so the rows are built again from
 * fresh data.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using UnityEngine;

/// <summary>
/// Leaderboard of an online race: the room's results at the split ahead (the leader's time, then the riders
/// after it) and the main rider's gap and rank by the race time; rebuilt when the room's results change.
/// </summary>
public class OnlineRaceSplitsScript : BaseSplitsScript
{
    public OnlineRaceNetworkController networkController;

    private MainRiderSplitResult mainRiderResult;

    private void Start()
    {
        networkController.onSplitDataChanged += SplitDataChanged;
    }

    private void SplitDataChanged(int splitIndex, List<UserSplitResult> results)
    {
        // The next update takes the new results.
        if (splitIndex == CurrentSplitIndex)
            resultsAdded = false;
    }

    protected override void SetSplitResults()
    {
        allSplitResults = networkController.GetSplitResults(CurrentSplitIndex);
    }

    protected override void SetOnSplitPanel(IRouteRider rider)
    {
        base.SetOnSplitPanel(rider);
        onSplitPanel.userSplitTime.text = TimeFormatter.Format(trainingController.OnlineRaceTime, TimeFormat.Style1);
    }

    protected override void AddResults()
    {
        base.AddResults();
        // The first result is taken as the leader. An empty list returns before any row is built
        // here.
        var best = allSplitResults.FirstOrDefault();
        var rider = trainingController.MainRider;
        if (best == null)
            return;

        var riders = trainingController.GetAllRouteRiders(false).ToArray();
        var leader = Instantiate(resultPrefab, resultsGrid.transform).GetComponent<RiderSplitResult>();
        leader.Leader = true;
        leader.SetResult(best, riders);
        leader.LoadAvatar();
        mainRiderResult = Instantiate(mainRiderPrefab, resultsGrid.transform).GetComponent<MainRiderSplitResult>();
        mainRiderResult.Init(rider.Name, rider.Color, rider.ID);
        mainRiderResult.LoadAvatar();

        // The leader and the main rider take two cells of a grid of resultsColumns × 3. With 4
        // columns, for example, 10 more rows follow, starting from the second result.
        foreach (var result in allSplitResults.Skip(1).Take(resultsColumns * 3 - 2))
        {
            var row = Instantiate(resultPrefab, resultsGrid.transform).GetComponent<RiderSplitResult>();
            // LeaderTime must be set before SetResult, which formats the gap from it.
            row.LeaderTime = best.time;
            row.SetResult(result, riders);
            row.LoadAvatar();
        }

        resultsAdded = true;
        UpdateResults();
    }

    protected override void UpdateResults()
    {
        var time = trainingController.OnlineRaceTime;
        // The gap is the race time minus the leader's split time: 125 s against 120 s shows "+"
        // and 5 s. The rank is computed from the same time.
        mainRiderResult.UpdateTime(time - allSplitResults[0].time, SplitPositionHelper.GetSplitRank(time, allSplitResults, true));
    }

    protected override void UpdateOnSplitResults()
    {
        // The ranks of all rows are shown once; resultsUpdated stops later calls from doing it
        // again.
        if (resultsUpdated)
            return;

        foreach (var row in resultsGrid.GetComponentsInChildren<RiderSplitResult>())
            row.UpdatePosition();
        resultsUpdated = true;
    }
}
