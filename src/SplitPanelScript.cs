using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel shown at a split, with the rider's time there.
/// </summary>
public class SplitPanelScript : MonoBehaviour
{
    public Text userSplitTime;
}
