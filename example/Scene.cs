/*
 * Builds the whole scene in code: root objects, their components and the references between them,
 * with every prefab placed under an inactive Prefabs holder. Build creates the shared controllers
 * first (settings, UI container, pager, training, messaging), then calls AddControls, AddOnline
 * and AddResults in that order, since each reads fields set before it. Configure then applies
 * command-line options to Screen and to the training controller, and Run drives the frames, prints
 * the screen and resets. Option and Add are the small helpers the partial methods share.
 */
using System;
using Assets.Scripts.Messaging;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Assets.VideoInterpolator.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;

/// <summary>
/// What the game's scene holds: its objects, their components and the inspector fields the scene
/// sets, and the prefabs (kept under an inactive holder, so only their clones run).
/// </summary>
public partial class Scene
{
    public RouteTrainingController trainingController;
    public MessagingController messagingController;
    public SettingsController settingsController;
    public TrainingPagerController pagerController;
    public UIContainer uiContainer;
    public VideoPlayer videoPlayer;
    public Camera camera;

    /// <summary>
    /// The port only reaches messaging.port; the default 5151 matches the one Main uses when --port
    /// is absent.
    /// </summary>
    public static Scene Build(int port = 5151)
    {
        var scene = new Scene();
        Add<LoggerConfigurator>("Logger");
        var prefabs = new GameObject("Prefabs");
        // The holder is made inactive before anything is parented to it, so every prefab starts
        // under an inactive root.
        prefabs.SetActive(false);

        scene.camera = Add<Camera>("Main Camera");
        var interpolator = Add<VideoInterpolator>("VideoInterpolator", scene.camera.gameObject);
        // The interpolator lives on the camera object and starts disabled; the video object it is
        // pointed at starts inactive.
        interpolator.enabled = false;
        scene.videoPlayer = Add<VideoPlayer>("Video");
        scene.videoPlayer.gameObject.SetActive(false);
        interpolator.videoPlayer = scene.videoPlayer;

        scene.settingsController = Add<SettingsController>("Settings");

        var ui = new GameObject("UI");
        var container = scene.uiContainer = ui.AddComponent<UIContainer>();
        // The loading panel stays active, while the error dialog starts inactive and its button
        // calls the container's ErrorDialogButtonClick.
        container.loadingPanel = new GameObject("Loading");
        container.loadingPanel.transform.SetParent(ui.transform);
        container.loadingInfoText = Add<Text>("LoadingInfo", container.loadingPanel);
        container.errorDialog = new GameObject("ErrorDialog");
        container.errorDialog.transform.SetParent(ui.transform);
        container.errorDialog.SetActive(false);
        container.errorDialogText = Add<Text>("ErrorText", container.errorDialog);
        Add<Button>("ErrorButton", container.errorDialog).onClick.AddListener(container.ErrorDialogButtonClick);
        container.flashMessage = Add<FlashMessage>("FlashMessage", ui);
        container.flashMessage.messageText = Add<Text>("FlashText", container.flashMessage.gameObject);
        // Only the text's object is deactivated; the FlashMessage object itself stays active.
        container.flashMessage.messageText.gameObject.SetActive(false);

        var pager = Add<TrainingPagerController>("Pager", ui);
        // Page prefabs go under the holder; the map page also gets a MapRawImage child.
        pager.gameObject.AddComponent<HorizontalScrollSnap>();
        pager.videoPagePrefab = Add<Image>("VideoPage", prefabs).gameObject;
        pager.mapPagePrefab = Add<Image>("MapPage", prefabs).gameObject;
        Add<RawImage>("MapRawImage", pager.mapPagePrefab);
        pager.statisticsPagePrefab = StatisticsPage(prefabs);
        pager.placeholderPrefab = new GameObject("PlaceholderPrefab");
        pager.placeholderPrefab.transform.SetParent(prefabs.transform);
        scene.pagerController = pager;

        // Training and UI container point at each other, as do training and pager and, below,
        // training and messaging; all these links exist before any of the AddControls, AddOnline
        // or AddResults calls.
        var controller = scene.trainingController = Add<RouteTrainingController>("TrainingController");
        controller.videoPlayer = scene.videoPlayer;
        controller.videoInterpolator = interpolator;
        controller.uiContainer = container;
        container.trainingController = controller;
        controller.trainingPagerController = pager;
        controller.malePrefab = RiderPrefab("Male", prefabs);
        controller.femalePrefab = RiderPrefab("Female", prefabs);
        controller.ghostPrefab = RiderPrefab("Ghost", prefabs);
        var map = Add<MapController>("Map", prefabs);
        map.distanceText = Add<Text>("MapDistance", map.gameObject);
        controller.mapPrefab = map.gameObject;
        controller.roadSignControllerPrefab = Add<RoadSignController>("RoadSigns", prefabs).gameObject;
        // Each depth field gets its own new material.
        controller.zDepthMaterial = new Material();
        controller.zDepthShadowsMaterial = new Material();
        controller.settingsController = scene.settingsController;
        pager.trainingController = controller;
        pager.settingsController = scene.settingsController;

        var messaging = scene.messagingController = Add<MessagingController>("Messaging");
        messaging.port = port;
        messaging.trainingController = controller;
        messaging.settingsController = scene.settingsController;
        controller.messagingController = messaging;

        // Order matters: AddControls reads pagerController, trainingController,
        // messagingController and settingsController, and AddResults reads the
        // onlineRaceNetworkController that AddOnline sets.
        AddControls(scene, ui, prefabs);
        AddOnline(scene, ui, prefabs);
        AddResults(scene, ui, prefabs);
        return scene;
    }

    /// <summary>
    /// What the command line sets: the screen's size and dpi (-screen-width, -screen-height, -screen-dpi) and
    /// the training controller's inspector option -showGhostRiders.
    /// </summary>
    public void Configure(string[] args)
    {
        // Each option applies only when it is followed by a value; a value that is not an integer
        // makes int.Parse throw. The dpi uses the invariant culture, so "1.5" reads as one and a
        // half on any locale.
        if (Option(args, "-screen-width") is string width)
            Screen.width = int.Parse(width);
        if (Option(args, "-screen-height") is string height)
            Screen.height = int.Parse(height);
        if (Option(args, "-screen-dpi") is string dpi)
            Screen.dpi = float.Parse(dpi, System.Globalization.CultureInfo.InvariantCulture);
        // This is a bare flag: its presence anywhere in args sets true and its absence sets false,
        // overwriting any earlier value.
        trainingController.showGhostRiders = Array.IndexOf(args, "-showGhostRiders") >= 0;
    }

    /// <summary>
    /// Runs the frames until the game quits, prints the screen, then destroys every object, as the engine does at quit.
    /// </summary>
    public static void Run()
    {
        // PrintScreen has to come before Reset, because Reset destroys the objects the screen is
        // drawn from.
        Player.Run();
        Player.PrintScreen(Console.Out);
        Player.Reset();
    }

    internal static string Option(string[] args, string name)
    {
        // This is an exact, case-sensitive match on the first occurrence. For args "--port 6000",
        // i is 0 and "6000" is returned; with "--port" as the last argument, i equals Length - 1
        // and null is returned.
        int i = Array.IndexOf(args, name);
        return i >= 0 && i < args.Length - 1 ? args[i + 1] : null;
    }

    // The parts of later issues, each in its own file (Scene.Controls.cs, Scene.Online.cs, Scene.Results.cs).
    static partial void AddControls(Scene scene, GameObject ui, GameObject prefabs);
    static partial void AddOnline(Scene scene, GameObject ui, GameObject prefabs);
    static partial void AddResults(Scene scene, GameObject ui, GameObject prefabs);

    internal static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        // Without a parent the object stays at the scene root. The component is returned, so
        // callers use .gameObject when they need the object.
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    private static GameObject RiderPrefab(string name, GameObject prefabs)
    {
        // Each rider prefab gets a Name text child, and the controller keeps that child's object.
        var rider = Add<RouteRiderController>(name, prefabs);
        rider.nameGameObject = Add<Text>("Name", rider.gameObject).gameObject;
        return rider.gameObject;
    }

    /// <summary>
    /// The statistics page: its tabs, each holding the texts of one statistic, and the layouts.
    /// </summary>
    private static GameObject StatisticsPage(GameObject prefabs)
    {
        var statistics = Add<StatisticsScript>("StatisticsPage", prefabs);
        var page = statistics.gameObject;
        // Holding the view as object lets reflection write into a single instance even if
        // StatisticsView is a value type; it is cast back and stored in statistics.view at the
        // end.
        object view = statistics.view;
        // For "DistanceTab:Distance,DistanceUnits", a DistanceTab canvas fills the field
        // DistanceTab, then Distance and DistanceUnits texts under it fill the fields of those
        // names. A name with no matching public field makes GetField return null, and SetValue
        // then throws.
        foreach (var tab in Tabs.Split(';'))
        {
            var names = tab.Split(':');
            var canvas = Add<Canvas>(names[0], page);
            typeof(StatisticsView).GetField(names[0]).SetValue(view, canvas);
            foreach (var text in names[1].Split(','))
                typeof(StatisticsView).GetField(text).SetValue(view, Add<Text>(text, canvas.gameObject));
        }
        var v = (StatisticsView)view;
        // The grids and layout groups are direct children of the page, not of any tab.
        v.routeStatsItems = Add<GridLayoutGroup>("RouteStatsItems", page);
        v.activityStatsItems = Add<GridLayoutGroup>("ActivityStatsItems", page);
        v.stats = Add<VerticalLayoutGroup>("Stats", page);
        v.routeStats = Add<VerticalLayoutGroup>("RouteStats", page);
        v.activityStats = Add<VerticalLayoutGroup>("ActivityStats", page);
        statistics.view = v;
        return page;
    }

    /// <summary>
    /// Tabs are split by ';', a tab's name from its texts by ':', and the texts by ','; every name
    /// must match a public field of StatisticsView.
    /// </summary>
    private const string Tabs = "DistanceTab:Distance,DistanceUnits;DistanceToFinishTab:DistanceToFinish,DistanceToFinishUnits;"
        + "ElevationGainTab:ElevationGain,ElevationGainUnits;SlopeTab:AvgSlope,MaxSlope;PowerTab:AvgPower,MaxPower;"
        + "WpKgTab:AvgWpKg,MaxWpKg;FtpTab:AvgFTP,MaxFTP;TssTab:TSS,IF;SpeedTab:AvgSpeed,MaxSpeed,SpeedUnits;"
        + "EnergyTab:Energy;HeartRateTab:AvgHeartRate,MaxHeartRate;CadenceTab:AvgCadence,MaxCadence";
}
