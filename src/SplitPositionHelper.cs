using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Ranks a time among the results of a split.
/// </summary>
public static class SplitPositionHelper
{
    /// <summary>
    /// 1 + the results faster than the time. Off an online race the results hold only the best times, so a rank
    /// past their count comes back negative (shown as "N+").
    /// </summary>
    public static int GetSplitRank(double time, List<UserSplitResult> results, bool onlineRace)
    {
        var rank = 1 + results.Count(r => r.time < time);
        return !onlineRace && rank > results.Count ? -rank : rank;
    }
}
