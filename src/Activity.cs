using System;

/// <summary>
/// A finished ride of one rider, written as JSON to the rider's training file.
/// </summary>
[Serializable]
public class Activity
{
    public int userId;
    /// <summary>Unix time of the start (s).</summary>
    public double startTime;
    public double totalTime;
    public double runningTime;
    public double distance;
    public double work;
    public double averagePower;
    public double averageSpeed;
    public double averageHeartRate;
    public double averageCadence;

    public TrainingType trainingType;
    public int onlineRaceId;
    public string name;
    public int routeId;
    public bool race;
    public double climb;
}
