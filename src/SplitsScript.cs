/*
 * Shows a live split leaderboard for the main rider on top of BaseSplitsScript. AddResults makes a
 * leader row and a main rider row, then queues the later results the rider has not yet reached.
 * Each UpdateResults call re-ranks the rider, removes rows the rider has passed, and lets
 * CheckCreateResults top up the grid from that queue. SetResultsVisibility then shows only the
 * first resultsColumns * 3 rows.
 */
using System.Linq;
using UnityEngine;

public class SplitsScript : BaseSplitsScript
{
	protected override void UpdateApproachingPanel()
	{
		base.UpdateApproachingPanel();
	}

	protected override void SetOnSplitPanel( IRouteRider rider )
	{
		base.SetOnSplitPanel( rider );
		onSplitPanel.userSplitTime.text = TimeFormatter.Format( rider.Training.TotalTime, TimeFormat.Style1 );
	}

	protected override void AddResults()
	{
		base.AddResults();
		// The first entry of allSplitResults is taken as the leader; with no results or no main
		// rider, no rows are made.
		var best = this.allSplitResults.FirstOrDefault();
		var rider = this.trainingController.MainRider;
		if( best == null || rider == null )
			return;

		var leaderResult = GameObject.Instantiate( this.resultPrefab, this.resultsGrid.transform );
		var leaderSplitResult = leaderResult.GetComponent<RiderSplitResult>();
		leaderSplitResult.Leader = true;
		leaderSplitResult.SetResult( best, this.trainingController.GetAllRouteRiders( false ).ToArray() );

		var mainRiderResult = GameObject.Instantiate( this.mainRiderPrefab, this.resultsGrid.transform );
		var mainRiderSplitResult = mainRiderResult.GetComponent<MainRiderSplitResult>();
		mainRiderSplitResult.Init( rider.Name, rider.Color, rider.ID );
		this.lastPosition = SplitPositionHelper.GetSplitRank( rider.Training.TotalTime, this.allSplitResults, false );
		// A rider faster than the leader gets the main rider row moved above the leader row.
		if( rider.Training.TotalTime < best.time )
			mainRiderResult.transform.SetAsFirstSibling();

		// Skips the leader and keeps only results slower than the rider's current running time;
		// createdResults tracks how far CheckCreateResults has read through this queue.
		this.splitResultsCreateQueue = this.allSplitResults.Skip( 1 ).Where( r => r.time > rider.Training.RunningTime ).ToList();
		this.resultsAdded = true;
	}

	protected override void UpdateResults()
	{
		var best = this.allSplitResults.FirstOrDefault();
		var rider = this.trainingController.MainRider;
		if( best == null || rider == null )
			return;

		var mainRiderResult = this.resultsGrid.GetComponentInChildren<MainRiderSplitResult>();
		int position = SplitPositionHelper.GetSplitRank( rider.Training.RunningTime, this.allSplitResults, false );
		// The shown time is relative to the leader: running 125 s against a leader at 120 s gives
		// 5.
		mainRiderResult.UpdateTime( rider.Training.RunningTime - best.time, position );

		var addedPassedResultsCount = 0;

		// On losing rank 1, the top row, the main rider row moved up in AddResults, drops back
		// below the leader.
		if( this.lastPosition != position && this.lastPosition == 1 )
		{
			this.resultsGrid.transform.GetChild( 0 ).SetSiblingIndex( 1 );
		}

		if( this.resultsGrid.transform.childCount > 2 )
		{
			// Rows from index 2 follow queue order, so counting stops at the first result the
			// rider has not yet beaten.
			for( int i = 2; i < this.resultsGrid.transform.childCount; i++ )
			{
				if( this.resultsGrid.transform.GetChild( i ).GetComponent<RiderSplitResult>().Result.time < rider.Training.RunningTime )
				{
					addedPassedResultsCount++;
					this.passedResults++;
				}
				else
				{
					break;
				}
			}

			for( int c = 0; c < addedPassedResultsCount; c++ )
			{
				// Destroy is deferred to the frame end, so the passed rows keep their indexes
				// from 2 on inside this loop.
				Destroy( this.resultsGrid.transform.GetChild( 2 + c ).gameObject );
			}
		}

		this.lastPosition = position;
		this.CheckCreateResults( best );
		SetResultsVisibility();
	}

	protected override void CheckCreateResults( UserSplitResult leader )
	{
		// Skip resumes where the previous call stopped: with createdResults 4 and a take count of
		// 2, queue entries 4 and 5 are created.
		var resultsToCreate = this.splitResultsCreateQueue.Skip( this.createdResults ).Take( this.GetTakeResultsCount() ).ToList();

		foreach( var result in resultsToCreate )
		{
			var resultObject = GameObject.Instantiate( this.resultPrefab, this.resultsGrid.transform );
			var splitResult = resultObject.GetComponent<RiderSplitResult>();
			splitResult.Leader = false;
			splitResult.LeaderTime = leader.time;
			splitResult.SetResult( result, this.trainingController.GetAllRouteRiders( false ).ToArray() );
			this.createdResults++;
		}

		// Cleared on each call, so passedResults only holds the count from the current
		// UpdateResults pass.
		this.passedResults = 0;
	}

	protected override void UpdateOnSplitResults()
	{
		base.UpdateOnSplitResults();
		if( resultsUpdated )
			return;

		var mainRiderResult = this.resultsGrid.GetComponentInChildren<MainRiderSplitResult>();
		if( mainRiderResult != null )
			mainRiderResult.ShowPosition();

		// Starts at 1 to skip the top row, whose rank shows already; the main rider's row is a
		// RiderSplitResult too (MainRiderSplitResult).
		for( int i = 1; i < this.resultsGrid.transform.childCount; i++ )
		{
			var splitResult = this.resultsGrid.transform.GetChild( i ).GetComponent<RiderSplitResult>();
			if( splitResult != null )
				splitResult.UpdatePosition();
		}

		this.resultsUpdated = true;
	}

	private void SetResultsVisibility()
	{
		for( int i = 0; i < this.resultsGrid.transform.childCount; i++ )
		{
			GameObject go = this.resultsGrid.transform.GetChild( i ).gameObject;
			// With resultsColumns 2, children 0 to 5 stay active and the rest are hidden; only
			// active rows load avatars.
			var setActive = i < resultsColumns * 3;

			go.SetActive( setActive );

			if( setActive )
				go.GetComponent<RiderSplitResult>().LoadAvatar();
		}
	}

	protected override void SetSplitResults()
	{
		this.allSplitResults = CurrentSplit.results.ToList();
	}
}
