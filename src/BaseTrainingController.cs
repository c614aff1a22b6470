/*
 * Update and the background timer both advance Training under backgroundLock, then update each
 * real rider under the same lock, so work from the timer thread and from the frame never runs at
 * once. The first rider added becomes MainRider and gets the pedaling handler. If that rider is
 * removed, a remaining rider takes its place. FinishRide runs once and writes one JSON Activity
 * for each rider that has a training file path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// Holds the training and the real riders on this device, advances them each frame (and on a timer
/// while the application is paused) and writes their activities at the finish.
/// </summary>
public abstract class BaseTrainingController<T> : MonoBehaviourWithLog where T : RealRider
{
    // under the 1 s of the slope's send limit, so that the slope goes once a second in the background
    private const int BackgroundUpdateInterval = 100; //ms

    public SettingsController settingsController;
    public MessagingController messagingController;

    /// <summary>
    /// Keyed by the rider ID that the controller generates, not by UserID.
    /// </summary>
    protected Dictionary<int, T> realRiders = new Dictionary<int, T>();
    /// <summary>
    /// Shared by the frame thread and the background timer's thread pool callbacks.
    /// </summary>
    protected readonly object backgroundLock = new object();

    /// <summary>
    /// Non-null only while the application is paused.
    /// </summary>
    private Timer backgroundTimer;

    public Training Training { get; private set; } = new Training();

    public T MainRider { get; private set; }

    public Dictionary<int, T> RealRiders { get { return realRiders; } }

    public Color MainRiderColor { get { return VTColor.RiderColors[0]; } }

    protected virtual void Start() {
    }

    protected virtual void Update() {
        lock (backgroundLock) {
            Training.Update(Time.deltaTime);
        }
        UpdateRiders();
    }

    protected virtual void LateUpdate() {
    }

    private void OnApplicationPause(bool pause) {
        if (pause && backgroundTimer == null) {
            // The callback runs on a thread-pool thread, first after 100 ms and then every 100 ms,
            // until the application resumes.
            backgroundTimer = new Timer(_ => UpdateOnBackground(), null, BackgroundUpdateInterval, BackgroundUpdateInterval);
        }
        else if (!pause && backgroundTimer != null) {
            backgroundTimer.Dispose();
            backgroundTimer = null;
        }
    }

    private void OnDestroy() {
        // Disposes any running background timer, so its callback cannot reach this object after it
        // is destroyed.
        OnApplicationPause(false);
    }

    protected virtual void UpdateOnBackground() {
        lock (backgroundLock) {
            // no frame runs in the background: the host's lines are handled here
            messagingController.HandleLines();
            // Dividing by 1000.0 keeps this floating-point: each tick advances 0.1 s. Integer
            // division 100 / 1000 would give 0.
            Training.Update(BackgroundUpdateInterval / 1000.0);
        }
        UpdateRiders();
    }

    protected virtual void UpdateRiders() {
        // The lock is taken per rider, so the frame and the timer alternate between riders instead
        // of holding the lock for the whole loop.
        foreach (var rider in realRiders.Values) {
            lock (backgroundLock) {
                rider.Update();
                rider.LateUpdate();
            }
        }
    }

    public virtual void Reset() {
        // The keys are copied first, because RemoveRealRider changes the dictionary, and changing
        // it while enumerating it would throw.
        foreach (var id in realRiders.Keys.ToList())
            RemoveRealRider(id);
        Training = new Training();
    }

    protected virtual void MainRider_OnPedalingChanged(PedalingChange change) {
        logger.Info("Main rider pedaling change: {0}", change.ChangeType);
    }

    public virtual void StartRide() {
        Training.Start();
    }

    public virtual void PauseRide() {
        Training.Pause();
    }

    public virtual void ResumeRide() {
        Training.Resume();
    }

    public virtual void FinishRide() {
        // A repeated call returns here, so activity files are written only at the first finish.
        if (Training.IsFinished)
            return;
        Training.Finish();
        foreach (var rider in realRiders.Values) {
            if (string.IsNullOrEmpty(rider.MainTrainingFilePath))
                continue;
            logger.Info($"Save activity filepath={rider.MainTrainingFilePath}");
            // Overwrites any existing file at that path.
            File.WriteAllText(rider.MainTrainingFilePath, JsonUtility.ToJson(CreateActivity(rider.ID)));
        }
    }

    public virtual bool AddRealRider(T rider) {
        // A rider whose UserID is already present is refused with false and is given no ID.
        if (GetRealRiderByUserID(rider.UserID) != null)
            return false;
        rider.ID = GenerateRiderId();
        realRiders.Add(rider.ID, rider);
        if (MainRider == null) {
            MainRider = rider;
            rider.OnPedalingChanged += MainRider_OnPedalingChanged;
        }
        return true;
    }

    public virtual void RemoveRealRider(int ID) {
        var rider = GetRealRider(ID);
        if (rider == null)
            return;
        rider.Dispose();
        realRiders.Remove(ID);
        if (rider == MainRider) {
            // The new main rider is whichever rider the dictionary enumerates first, or null when
            // none remain.
            MainRider = realRiders.Values.FirstOrDefault();
            if (MainRider != null)
                MainRider.OnPedalingChanged += MainRider_OnPedalingChanged;
        }
    }

    protected virtual Activity CreateActivity(int riderId) {
        var rider = GetRealRider(riderId);
        // startTime is now minus the training's total time, so it matches the real start only when
        // the activity is built at the finish.
        return new Activity {
            userId = rider.UserID,
            startTime = UnixTimestamp.Now - Training.TotalTime,
            totalTime = Training.TotalTime,
            runningTime = Training.RunningTime,
            distance = rider.Distance,
            work = rider.Work,
            averagePower = rider.GetAverageValue(SampleType.Power),
            averageSpeed = rider.GetAverageValue(SampleType.Speed),
            averageHeartRate = rider.GetAverageValue(SampleType.HeartRate),
            averageCadence = rider.GetAverageValue(SampleType.Cadence)
        };
    }

    public virtual List<int> GetAllRidersIds() {
        return new List<int>(realRiders.Keys);
    }

    protected int GenerateRiderId() {
        return IdGenerator.GenerateId(GetAllRidersIds());
    }

    public T GetRealRider(int ID) {
        // An unknown ID leaves rider as default(T), which is null because T is a class.
        realRiders.TryGetValue(ID, out T rider);
        return rider;
    }

    public T GetRealRiderByUserID(int userID) {
        return realRiders.Values.FirstOrDefault(r => r.UserID == userID);
    }
}
