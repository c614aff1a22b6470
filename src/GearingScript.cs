using System;
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main rider's gear, shifted by the gear buttons within its range; each change is sent to the host.
/// </summary>
public class GearingScript : MonoBehaviour
{
    public RouteTrainingController trainingController;
    public MessagingController messagingController;
    public int minGear;
    public int maxGear;
    public int gear;
    public Text gearText;

    void Start() {
        gearText.text = gear.ToString();
    }

    /// <summary>
    /// Called by the GearPlus button.
    /// </summary>
    public void ButtonPlusClick() {
        SetGear(gear + 1);
    }

    /// <summary>
    /// Called by the GearMinus button.
    /// </summary>
    public void ButtonMinusClick() {
        SetGear(gear - 1);
    }

    private void SetGear(int value) {
        value = Math.Max(minGear, Math.Min(maxGear, value));
        var rider = trainingController.MainRider;
        if (value == gear || rider == null)
            return;
        gear = value;
        gearText.text = gear.ToString();
        var data = new SetGearData { ID = rider.UserID, gear = gear };
        messagingController.Send("set_gear", JsonUtility.ToJson(data));
    }
}
