using UnityEngine;

/// <summary>
/// Initializes and destroys spilt and online race result dialogs
/// </summary>
public class ResultsWrapperScript : MonoBehaviour
{
    /// <summary>
    /// The training controller
    /// </summary>
    public RouteTrainingController trainingController;

    /// <summary>
    /// Indicates whether has been set or not
    /// </summary>
    private bool set;

    private void Start()
    {
        set = false;
    }

    private void Update()
    {
        if (set)
            return;

        // Waits until the training controller is initialized before choosing which dialog runs;
        // the choice is made once.
        if (trainingController.Initialized)
        {
            // Exactly one of the two dialogs is enabled, depending on whether this is an online
            // race.
            GetComponent<RouteResultsDialogScript>().enabled = !trainingController.OnlineRace;
            GetComponent<OnlineRaceResultsDialogScript>().enabled = trainingController.OnlineRace;
            set = true;
        }
    }

    /// <summary>
    /// Destroys both online race and normal result dialogs
    /// </summary>
    public void Destroy()
    {
        GetComponent<RouteResultsDialogScript>().Destroy();
        GetComponent<OnlineRaceResultsDialogScript>().Destroy();
    }
}
