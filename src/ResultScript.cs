using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script used for prefab, allows us to set values in code.
/// </summary>
public class ResultScript : MonoBehaviour
{
    /// <summary>
    /// The view fields filled in by the results dialogs.
    /// </summary>
    public Result result;
}
