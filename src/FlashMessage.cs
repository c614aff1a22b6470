/*
 * ShowFlashMessage sets the text and a hide time, and Update hides the text once that time passes.
 * A new message replaces the text and restarts the three seconds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message for a few seconds.
/// </summary>
public class FlashMessage : MonoBehaviour
{
    private const float ShowDuration = 3f; //sec

    public Text messageText;

    /// <summary>
    /// float.MaxValue means no hide is pending.
    /// </summary>
    private float hideTime = float.MaxValue;

    public void ShowFlashMessage(string text) {
        messageText.text = text;
        messageText.gameObject.SetActive(true);
        hideTime = Time.time + ShowDuration;
    }

    void Update() {
        if (Time.time >= hideTime) {
            messageText.gameObject.SetActive(false);
            hideTime = float.MaxValue;
        }
    }
}
