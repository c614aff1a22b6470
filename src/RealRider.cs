using System;

/// <summary>
/// A rider on this device, riding on a trainer: its profile, training scores and pedaling.
/// </summary>
public abstract class RealRider : Rider
{
    private const double AutoPauseDelay = 3; //sec
    private const double AutoStopDelay = 600; //sec
    private const double NormalizedPowerWindow = 30; //sec

    private double lastPedalingTime;
    private bool autoPaused;
    private bool autoResumed;
    private bool autoStopped;

    public event Action<PedalingChange> OnPedalingChanged;

    public int UserID { get; set; }

    public string Country { get; set; }

    public string AvatarURL { get; set; }

    public float FTP { get; set; }

    public string MainTrainingFilePath { get; set; }

    /// <summary>
    /// % of the uphill slope the rider feels.
    /// </summary>
    public float RealityLevel { get; set; } = 100;

    /// <summary>
    /// NP / FTP; NaN without power samples or FTP.
    /// </summary>
    public double IntensityFactor { get { return FTP > 0 ? GetNormalizedPower() / FTP : double.NaN; } }

    /// <summary>
    /// seconds · NP · IF / (FTP · 3600) · 100; NaN without power samples or FTP.
    /// </summary>
    public double TrainingStressScore { get
        {
            if (FTP <= 0)
                return double.NaN;
            double np = GetNormalizedPower();
            return Training.RunningTime * np * (np / FTP) / (FTP * 3600) * 100;
        } }

    public override void Initialize(Training training, Route route) {
        base.Initialize(training, route);
        lastPedalingTime = training.TotalTime;
        autoPaused = autoResumed = autoStopped = false;
    }

    public override void Update() {
        base.Update();
        UpdatePedaling();
    }

    public override void Dispose() {
        base.Dispose();
        OnPedalingChanged = null;
    }

    /// <summary>
    /// 4th root of the mean of the 30 s rolling average power to the 4th, over the running time.
    /// </summary>
    private double GetNormalizedPower() {
        LinearSpline power = GetRunningSamples(SampleType.Power);
        if (power == null)
            return double.NaN;
        double sum = 0;
        int count = 0;
        for (double t = Math.Min(power.Start + NormalizedPowerWindow, power.End); t <= power.End; t += 1) {
            sum += Math.Pow(power.Average(t - NormalizedPowerWindow, t), 4);
            count++;
        }
        return Math.Pow(sum / count, 0.25);
    }

    /// <summary>
    /// Raises AutoPause after 3 s without pedaling while running, AutoResume when pedaling while
    /// paused and AutoStop after 10 min without pedaling, each once, on the training's total time.
    /// </summary>
    private void UpdatePedaling() {
        if (!Training.IsRunning && !Training.IsPaused)
            return;
        double time = Training.TotalTime;
        // An absent value is NaN, which is not > 0.
        bool pedaling = GetCurrentValue(SampleType.Power, out bool hasPower) > 0
            || GetCurrentValue(SampleType.Cadence, out bool hasCadence) > 0;
        if (pedaling) {
            lastPedalingTime = time;
            autoPaused = autoStopped = false;
            if (Training.IsPaused && !autoResumed) {
                autoResumed = true;
                RaisePedalingChanged(PedalingChangeType.AutoResume);
            }
            if (Training.IsRunning)
                autoResumed = false;
            return;
        }
        autoResumed = false;
        double idle = time - lastPedalingTime;
        if (Training.IsRunning && idle >= AutoPauseDelay && !autoPaused) {
            autoPaused = true;
            RaisePedalingChanged(PedalingChangeType.AutoPause);
        }
        if (idle >= AutoStopDelay && !autoStopped) {
            autoStopped = true;
            RaisePedalingChanged(PedalingChangeType.AutoStop);
        }
    }

    private void RaisePedalingChanged(PedalingChangeType type) {
        OnPedalingChanged?.Invoke(new PedalingChange(type));
    }
}
