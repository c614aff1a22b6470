/*
 * Each frame once training is initialized, maps key presses to gearing, paging, pausing, map zoom,
 * map type and camera distance. A screenshot key is checked separately through GUI events outside
 * the editor.
 */
using UnityEngine;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;

public class KeyboardShortcutsController : MonoBehaviour
{
	public TrainingPagerController trainingPager;
	public RouteTrainingController trainingController;
	public GearingScript gearingScript;
	public SettingsController settings;

	void Update()
	{
		if (!trainingController.Initialized)
			return;
		
		// The else-if chain handles at most one action per frame, taking the first matching group.
		if (CheckKeys(KeyCode.Keypad6, KeyCode.D))
		{
			gearingScript.ButtonPlusClick();
		}
		else if (CheckKeys(KeyCode.Keypad4, KeyCode.A))
		{
			gearingScript.ButtonMinusClick();
		}
		else if (CheckKeys(KeyCode.R, KeyCode.Return, KeyCode.KeypadEnter))
		{
			trainingPager.NextPage(true);
		}
		else if (CheckKeys(KeyCode.Space, KeyCode.Q, KeyCode.Keypad7))
		{
			trainingController.PauseRide();
		} 
		else if (CheckKeys(KeyCode.KeypadPlus, KeyCode.Plus, KeyCode.Z, KeyCode.Y))
		{
			settings.MapZoomIn();
		}
		else if (CheckKeys(KeyCode.KeypadMinus, KeyCode.Minus, KeyCode.X))
		{
			settings.MapZoomOut();
		} 
        else if (CheckKeys(KeyCode.M))
        {
            // Cycles through 0, 1, 2: from 2, (2 + 1) % 3 gives 0.
            settings.UpdateMapType((settings.Settings.mapType + 1) % 3);
        } 
        else if (CheckKeys(KeyCode.V))
        {
            settings.UpdateCameraDistance((settings.Settings.cameraDistance + 1) % 3);
        }
    }

	/// <summary>
	/// True if any listed key went down this frame; an empty list gives false.
	/// </summary>
	private bool CheckKeys(params KeyCode[] keys)
	{
		foreach (var key in keys)
			if (Input.GetKeyDown(key))
				return true;
		return false;
	}

	private void OnGUI()
	{
		// Screenshots are only taken in built players.
		if (Application.isEditor)
			return;
		if (CheckPrintScreen())
		{
			UIUtils.SaveScreenshot(settings.Settings.screenshotsDir);
		}
	}

	private bool CheckPrintScreen()
	{
		if (Event.current == null)
			return false;
		// Reads the current GUI event, which is null outside event processing.
		return Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.SysReq;
	}
}
