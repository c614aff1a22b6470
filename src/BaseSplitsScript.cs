using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The splits leaderboard. Approaching the next split ahead of the main rider it shows the split's results beside
/// the rider's; when the rider reaches the split it shows the rider's time and positions there for a few seconds,
/// then clears and moves on to the next split.
/// </summary>
public abstract class BaseSplitsScript : MonoBehaviour
{
    private const float ApproachingDistance = 1000f; //m
    private const float OnSplitDuration = 5f; //sec

    public RouteTrainingController trainingController;
    public GameObject resultPrefab;
    public GameObject mainRiderPrefab;
    public GridLayoutGroup resultsGrid;
    public GameObject approachingPanel;
    public Text splitDistance;
    public SplitPanelScript onSplitPanel;

    /// <summary>
    /// The grid's columns; it shows three rows a column.
    /// </summary>
    public int resultsColumns = 2;

    protected List<UserSplitResult> allSplitResults = new List<UserSplitResult>();
    protected List<UserSplitResult> splitResultsCreateQueue = new List<UserSplitResult>();
    protected int lastPosition;
    protected int passedResults;
    protected int createdResults;
    protected bool resultsAdded;
    protected bool resultsUpdated;

    private int splitIndex = -1;
    private float reachedTime = -1;

    protected int CurrentSplitIndex { get { return splitIndex; } }

    protected SplitResult CurrentSplit { get { return splitIndex >= 0 ? trainingController.Splits[splitIndex] : null; } }

    private void Update()
    {
        var rider = trainingController.MainRider;
        if (!trainingController.Initialized || trainingController.Splits == null || rider == null)
            return;

        if (reachedTime >= 0)
        {
            if (Time.time - reachedTime < OnSplitDuration)
            {
                UpdateOnSplitResults();
                return;
            }
            Destroy();
        }

        if (splitIndex < 0)
            splitIndex = Array.FindIndex(trainingController.Splits, s => s.distance > rider.RouteDistance);
        if (splitIndex < 0)
            return;

        if (rider.RouteDistance >= CurrentSplit.distance)
        {
            reachedTime = Time.time;
            SetOnSplitPanel(rider);
            UpdateOnSplitResults();
        }
        else if (CurrentSplit.distance - rider.RouteDistance <= ApproachingDistance)
        {
            UpdateApproachingPanel();
            if (!resultsAdded)
            {
                SetSplitResults();
                AddResults();
            }
            else
            {
                UpdateResults();
            }
        }
    }

    /// <summary>
    /// Shows the approaching panel with the distance left to the split.
    /// </summary>
    protected virtual void UpdateApproachingPanel()
    {
        approachingPanel.SetActive(true);
        splitDistance.text = VTUnits.FormatDistance(CurrentSplit.distance - trainingController.MainRider.RouteDistance,
            trainingController.settingsController.Settings.UnitSystem);
    }

    /// <summary>
    /// Shows the on-split panel instead of the approaching one.
    /// </summary>
    protected virtual void SetOnSplitPanel(IRouteRider rider)
    {
        approachingPanel.SetActive(false);
        onSplitPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the rows for the new results; the derived script then adds its rows and sets resultsAdded.
    /// </summary>
    protected virtual void AddResults()
    {
        ClearResults();
    }

    protected abstract void UpdateResults();

    protected virtual void CheckCreateResults(UserSplitResult leader)
    {
    }

    protected virtual void UpdateOnSplitResults()
    {
    }

    /// <summary>
    /// Fills allSplitResults with the current split's results, fastest first.
    /// </summary>
    protected abstract void SetSplitResults();

    /// <summary>
    /// The rows that fit the grid, beside those it holds; rows destroyed this frame (passedResults) still count
    /// in it until the frame ends.
    /// </summary>
    protected int GetTakeResultsCount()
    {
        return Math.Max(0, resultsColumns * 3 - resultsGrid.transform.childCount + passedResults);
    }

    /// <summary>
    /// Hides the leaderboard and starts over from the split ahead.
    /// </summary>
    public void Destroy()
    {
        ClearResults();
        splitIndex = -1;
        reachedTime = -1;
        approachingPanel.SetActive(false);
        onSplitPanel.gameObject.SetActive(false);
    }

    private void ClearResults()
    {
        for (var i = 0; i < resultsGrid.transform.childCount; i++)
            Destroy(resultsGrid.transform.GetChild(i).gameObject);
        resultsAdded = false;
        resultsUpdated = false;
        createdResults = 0;
        passedResults = 0;
    }
}
