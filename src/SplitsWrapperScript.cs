/*
 * Waits in Update until the training controller is initialized, then enables
 * OnlineRaceSplitsScript for online races, SplitsScript for offline race mode, or neither, only
 * once.
 */
using Assets.Scripts.Utils;
using UnityEngine;

public class SplitsWrapperScript : MonoBehaviourWithLog
{
    public RouteTrainingController trainingController;

    private bool set;

    private void Start()
    {
        set = false;
    }

    private void Update()
    {
        if (set)
            return;

        if (trainingController.Initialized)
        {
            GetComponent<OnlineRaceSplitsScript>().enabled = trainingController.OnlineRace;
            GetComponent<SplitsScript>().enabled = !trainingController.OnlineRace && trainingController.RaceMode;
            logger.Info($"Setting splits: online race = {trainingController.OnlineRace}, racemode = {trainingController.RaceMode}");
            set = true;
        }
    }

    /// <summary>
    /// Forwards to both scripts whether or not they were enabled.
    /// </summary>
    public void Destroy()
    {
        GetComponent<OnlineRaceSplitsScript>().Destroy();
        GetComponent<SplitsScript>().Destroy();
    }
}
