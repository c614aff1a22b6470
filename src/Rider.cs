using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What every rider shares: who it is, where it is on the route, how it moves by its power, its
/// current samples and their history.
/// </summary>
public abstract class Rider
{
    private const double Gravity = 9.81;
    private const double RollingResistance = 0.004;
    private const double AirDensity = 1.225;
    private const double DragArea = 0.32;
    private const double MaxStep = 0.1; //sec
    private const double MaxSampleAge = 3; //sec
    private static readonly SampleType[] MeasuredTypes = { SampleType.Power, SampleType.Cadence, SampleType.HeartRate };

    private readonly Dictionary<SampleType, Sample> currentSamples = new Dictionary<SampleType, Sample>();
    private readonly Dictionary<SampleType, LinearSpline> samples = new Dictionary<SampleType, LinearSpline>();
    // The same values at the training's running time, for the statistics: paused time counts in none of them.
    private readonly Dictionary<SampleType, LinearSpline> runningSamples = new Dictionary<SampleType, LinearSpline>();
    private double lastRunningTime;
    private double distance;
    private double routeDistance;
    private double speed;
    private double climb;

    public int ID { get; set; }

    public string Name { get; set; }

    public Sex Sex { get; set; }

    public Color Color { get; set; }

    public float Weight { get; set; }

    public float BikeWeight { get; set; }

    /// <summary>
    /// All metres ridden.
    /// </summary>
    public float Distance { get { return (float)distance; } }

    /// <summary>
    /// Metres from the route's start.
    /// </summary>
    public float RouteDistance { get { return (float)routeDistance; } set { routeDistance = value; } }

    /// <summary>
    /// m/s
    /// </summary>
    public float Speed { get { return (float)speed; } protected set { speed = value; } }

    /// <summary>
    /// Metres of altitude gained.
    /// </summary>
    public float Climb { get { return (float)climb; } }

    public bool IsAtFinish { get; protected set; }

    public Training Training { get; private set; }

    protected Route Route { get; private set; }

    /// <summary>
    /// Work in J, over the running time.
    /// </summary>
    public double Work { get
        {
            LinearSpline power = GetRunningSamples(SampleType.Power);
            return power != null ? power.Integral(power.Start, power.End) : 0;
        } }

    public virtual void Initialize(Training training, Route route) {
        Training = training;
        Route = route;
        lastRunningTime = training.RunningTime;
    }

    public void SetCurrentSample(Sample sample) {
        currentSamples[sample.Type] = sample;
    }

    /// <summary>
    /// The current value of the type; a sample older than 3 s counts as absent. Speed is the
    /// rider's own.
    /// </summary>
    public double GetCurrentValue(SampleType type, out bool exists) {
        if (type == SampleType.Speed) {
            exists = true;
            return speed;
        }
        exists = currentSamples.TryGetValue(type, out Sample sample)
            && UnixTimestamp.Now - sample.Timestamp.Seconds <= MaxSampleAge;
        return exists ? sample.Value : double.NaN;
    }

    /// <summary>
    /// The recorded values of the type, or null when none were recorded.
    /// </summary>
    public LinearSpline GetSamples(SampleType type) {
        samples.TryGetValue(type, out LinearSpline spline);
        return spline;
    }

    /// <summary>
    /// The recorded values of the type at the training's running time, or null when none were recorded.
    /// </summary>
    protected LinearSpline GetRunningSamples(SampleType type) {
        runningSamples.TryGetValue(type, out LinearSpline spline);
        return spline;
    }

    /// <summary>
    /// Time-weighted over the running time; NaN with no samples.
    /// </summary>
    public double GetAverageValue(SampleType type) {
        LinearSpline spline = GetRunningSamples(type);
        return spline != null ? spline.Average(spline.Start, spline.End) : double.NaN;
    }

    public bool GetExtremeValues(SampleType type, out double min, out double max) {
        LinearSpline spline = GetSamples(type);
        min = spline != null ? spline.Min : double.NaN;
        max = spline != null ? spline.Max : double.NaN;
        return spline != null;
    }

    public void BackToStart() {
        routeDistance = 0;
        IsAtFinish = false;
    }

    /// <summary>
    /// Moves the rider by the running time passed since the last call.
    /// </summary>
    public virtual void Update() {
        double runningTime = Training.RunningTime;
        double elapsed = runningTime - lastRunningTime;
        lastRunningTime = runningTime;
        if (elapsed > 0)
            Move(elapsed);
    }

    /// <summary>
    /// While the training runs, records the current values at its total time.
    /// </summary>
    public virtual void LateUpdate() {
        if (!Training.IsRunning)
            return;
        double time = Training.TotalTime;
        foreach (SampleType type in MeasuredTypes) {
            double value = GetCurrentValue(type, out bool exists);
            if (exists)
                Record(type, time, value);
        }
        Record(SampleType.Speed, time, speed);
    }

    public virtual void Dispose() {
        currentSamples.Clear();
        samples.Clear();
        runningSamples.Clear();
    }

    private void Record(SampleType type, double time, double value) {
        Record(samples, type, time, value);
        Record(runningSamples, type, Training.RunningTime, value);
    }

    private static void Record(Dictionary<SampleType, LinearSpline> splines, SampleType type, double time, double value) {
        if (!splines.TryGetValue(type, out LinearSpline spline)) {
            spline = new LinearSpline();
            splines.Add(type, spline);
        }
        spline.Add(time, value);
    }

    /// <summary>
    /// The slope in % the rider rides on.
    /// </summary>
    protected virtual float GetSlope() {
        return Route.GetSlope(RouteDistance);
    }

    /// <summary>
    /// Rides the seconds by the power model: P = v·(m·g·(Crr·cosθ + sinθ) + ½·ρ·CdA·v²).
    /// </summary>
    protected virtual void Move(double seconds) {
        double power = GetCurrentValue(SampleType.Power, out bool exists);
        if (!exists)
            power = 0;
        double mass = Weight + BikeWeight;
        while (seconds > 0 && !IsAtFinish) {
            double dt = Math.Min(seconds, MaxStep);
            seconds -= dt;
            double theta = Math.Atan(GetSlope() / 100.0);
            double resistance = mass * Gravity * (RollingResistance * Math.Cos(theta) + Math.Sin(theta))
                + 0.5 * AirDensity * DragArea * speed * speed;
            speed = Math.Max(0, speed + (power / Math.Max(speed, 1) - resistance) / mass * dt);
            Advance(speed * dt);
        }
    }

    /// <summary>
    /// Goes the metres along the route, up to its end.
    /// </summary>
    protected void Advance(double meters) {
        double to = routeDistance + meters;
        if (to >= Route.Length) {
            to = Route.Length;
            IsAtFinish = true;
        }
        double gained = Route.GetAltitude((float)to) - Route.GetAltitude((float)routeDistance);
        if (gained > 0)
            climb += gained;
        distance += Math.Max(0, to - routeDistance);
        routeDistance = to;
    }
}
