using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ride's user interface: flash message, loading info and error dialog.
/// </summary>
public class UIContainer : MonoBehaviour
{
    public RouteTrainingController trainingController;
    public FlashMessage flashMessage;
    public SecondaryViewScript secondaryViewScript;
    public GameObject resultsWrapperPrefab;
    public GameObject splitsWrapperPrefab;

    /// <summary>
    /// The route's results and splits, made from their prefabs for each route.
    /// </summary>
    [HideInInspector]
    public ResultsWrapperScript resultsWrapper;
    [HideInInspector]
    public SplitsWrapperScript splitsWrapper;

    public GameObject loadingPanel;
    public Text loadingInfoText;

    public GameObject errorDialog;
    public Text errorDialogText;

    private Action errorDialogAction;

    public void ShowLoadingInfoText(string text) {
        loadingInfoText.text = text;
        loadingPanel.SetActive(true);
    }

    public void ShowErrorDialog(string text, Action onButton) {
        loadingPanel.SetActive(false);
        errorDialogText.text = text;
        errorDialogAction = onButton;
        errorDialog.SetActive(true);
    }

    void Update() {
        // The loading info shows only while the route loads; its last step comes after Initialize.
        if (loadingPanel.activeSelf && !trainingController.Initializing)
            loadingPanel.SetActive(false);

        // At the finish the results show: the dialog of the ride's kind builds them once.
        var rider = trainingController.MainRider;
        if (trainingController.Initialized && rider != null && rider.IsAtFinish) {
            resultsWrapper.gameObject.SetActive(true);
            if (trainingController.OnlineRace)
                resultsWrapper.GetComponent<OnlineRaceResultsDialogScript>().AddResults(rider, trainingController.OnlineRaceFinishTime);
            else
                resultsWrapper.GetComponent<RouteResultsDialogScript>().AddResults(rider, trainingController.Training.TotalTime);
        }
    }

    /// <summary>
    /// Called by the error dialog's button.
    /// </summary>
    public void ErrorDialogButtonClick() {
        errorDialogAction?.Invoke();
    }

    /// <summary>
    /// The route is loaded: the ride's user interface is ready.
    /// </summary>
    public void Initialize() {
        loadingPanel.SetActive(false);
        resultsWrapper = Instantiate(resultsWrapperPrefab, transform).GetComponent<ResultsWrapperScript>();
        splitsWrapper = Instantiate(splitsWrapperPrefab, transform).GetComponent<SplitsWrapperScript>();
        // the counterpart of its Disable: the view shows again and the script runs
        secondaryViewScript.secondaryView.gameObject.SetActive(true);
        secondaryViewScript.enabled = true;
    }

    /// <summary>
    /// The route is closed: hides what was shown for it and destroys its results and splits.
    /// </summary>
    public void Destroy() {
        errorDialog.SetActive(false);
        loadingPanel.SetActive(false);
        secondaryViewScript.Disable();
        // none were made when the route did not load
        if (resultsWrapper) {
            resultsWrapper.Destroy();
            Destroy(resultsWrapper.gameObject);
            splitsWrapper.Destroy();
            Destroy(splitsWrapper.gameObject);
        }
    }
}
