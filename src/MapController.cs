using Assets.Scripts.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map of the route. The picture (profile and rider marks) is the renderer's; this keeps what it
/// shows: the main rider's distance along the route, and the map type and zoom of the settings.
/// </summary>
public class MapController : MonoBehaviour
{
    /// <summary>Optional (scene-set): the main rider's distance, the route length, the map type and zoom.</summary>
    public Text distanceText;

    private RouteTrainingController controller;

    public bool IsActive { get { return gameObject.activeSelf; } }

    /// <summary>True while the map page is shown in the secondary view.</summary>
    public bool SecondaryViewMode { get; set; }

    public void Initialize(RouteTrainingController controller) {
        this.controller = controller;
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    private void Update() {
        if (distanceText == null || controller == null || controller.Route == null)
            return;
        float distance = controller.MainRider != null ? controller.MainRider.RouteDistance : 0f;
        Settings settings = controller.settingsController.Settings;
        // in km, or in miles in the English unit system, as the statistics page shows them
        UnitFormatter formatter = settings.UnitSystem == UnitSystem.English ? VTUnits.MilesFormatter : VTUnits.KilometresFormatter;
        distanceText.text = string.Format("{0} / {1}, type {2}, zoom {3}",
            formatter.FormatValue(UnitConverter.ConvertLength(distance, Unit.Meter, formatter.Unit)),
            formatter.Format(UnitConverter.ConvertLength(controller.Route.Length, Unit.Meter, formatter.Unit)), settings.mapType, settings.mapZoom);
    }
}
