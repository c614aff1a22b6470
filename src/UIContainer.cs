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
    }

    /// <summary>
    /// The route is closed: hides what was shown for it.
    /// </summary>
    public void Destroy() {
        errorDialog.SetActive(false);
        loadingPanel.SetActive(false);
    }
}
