/// <summary>
/// State and clocks of a ride: Prepared → Running ⇄ Paused → Finished.
/// </summary>
public class Training
{
    private bool started;
    private bool paused;
    private bool finished;

    public bool IsPrepared { get { return !started; } }

    public bool IsRunning { get { return started && !paused && !finished; } }

    public bool IsPaused { get { return started && paused && !finished; } }

    public bool IsFinished { get { return finished; } }

    /// <summary>
    /// Seconds since the start, pauses included.
    /// </summary>
    public double TotalTime { get; private set; }

    /// <summary>
    /// Seconds spent running.
    /// </summary>
    public double RunningTime { get; private set; }

    public void Start() {
        started = true;
    }

    public void Pause() {
        if (IsRunning)
            paused = true;
    }

    public void Resume() {
        if (IsPaused)
            paused = false;
    }

    public void Finish() {
        started = true;
        finished = true;
    }

    /// <summary>
    /// Advances the clocks by the time passed since the last call.
    /// </summary>
    public void Update(double seconds) {
        if (!started || finished)
            return;
        TotalTime += seconds;
        if (!paused)
            RunningTime += seconds;
    }
}
