/*
 * Builds the results dialog prefab and the splits leaderboard prefab under the inactive prefab
 * holder, hands them to the UI container, and sets the avatar base address. Each prefab carries
 * two scripts with a common base: the route script and the online-race script. Both start disabled
 * and get the same child views, so whichever one is enabled finds its parts in place. ResultView
 * builds the row views, and SplitRow reuses it. AddResults reads the online race network
 * controller, so it runs after AddOnline.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs of the results dialog (shown from the finish) and the splits leaderboard, each with its row prefabs.
/// </summary>
public partial class Scene
{
    /// <summary>
    /// The route's: UIContainer makes them from their prefabs for each route.
    /// </summary>
    public ResultsWrapperScript resultsWrapper => uiContainer.resultsWrapper;
    public SplitsWrapperScript splitsWrapper => uiContainer.splitsWrapper;

    static partial void AddResults(Scene scene, GameObject ui, GameObject prefabs)
    {
        // This reads the process command line, not the args Main received; with no -avatarBaseUrl
        // it stays null, and GetAvatarUrl then returns null.
        DownloadManager.AvatarBaseUrl = new CommandLineArgsParser().AvatarBaseUrl;
        var controller = scene.trainingController;

        // The dialogs start disabled (the wrapper enables one) and hidden (Show enables the canvas).
        var results = Add<ResultsWrapperScript>("Results", prefabs);
        var go = results.gameObject;
        go.SetActive(false);
        results.trainingController = controller;
        go.AddComponent<Canvas>().enabled = false;
        var panel = Add<Image>("Panel", go).gameObject;
        var rows = Add<Canvas>("Rows", panel);
        var layout = rows.gameObject.AddComponent<VerticalLayoutGroup>();
        // The main rider's own row is a plain child of the panel, outside the Rows layout, and
        // both dialogs receive it as result.
        var you = new GameObject("You");
        you.transform.SetParent(panel.transform);
        var yourResult = ResultView(you);
        var resultPrefab = Add<ResultScript>("Result", prefabs);
        // The row prefab keeps its own Result view built on its own object, so each copy carries
        // its own texts.
        resultPrefab.result = ResultView(resultPrefab.gameObject);
        var online = go.AddComponent<OnlineRaceResultsDialogScript>();
        online.messagingController = scene.messagingController;
        // Both dialogs get identical wiring; only the online one also gets the messaging
        // controller, set above.
        foreach (var dialog in new BaseResultsDialogScript[] { go.AddComponent<RouteResultsDialogScript>(), online })
        {
            dialog.enabled = false;
            dialog.trainingController = controller;
            dialog.layout = layout;
            dialog.resultsCanvas = rows;
            dialog.panel = (RectTransform)panel.transform;
            dialog.result = yourResult;
            dialog.resultPrefab = resultPrefab.gameObject;
        }

        var splits = Add<SplitsWrapperScript>("Splits", prefabs);
        splits.trainingController = controller;
        var approaching = new GameObject("Approaching");
        approaching.transform.SetParent(splits.transform);
        // Approaching, with its SplitDistance text, and OnSplit both start inactive, so neither
        // shows at first.
        approaching.SetActive(false);
        var distance = Add<Text>("SplitDistance", approaching);
        var onSplit = Add<SplitPanelScript>("OnSplit", splits.gameObject);
        onSplit.userSplitTime = Add<Text>("SplitTime", onSplit.gameObject);
        onSplit.gameObject.SetActive(false);
        var grid = Add<GridLayoutGroup>("Grid", splits.gameObject);
        // Both row kinds go through SplitRow, which hides their difference text.
        var rowPrefab = SplitRow<RiderSplitResult>("SplitResult", prefabs);
        var mainRowPrefab = SplitRow<MainRiderSplitResult>("MainRiderResult", prefabs);
        // Only the online splits script gets the network controller; it is whatever AddOnline
        // stored, so calling AddResults first would hand it null.
        var onlineSplits = splits.gameObject.AddComponent<OnlineRaceSplitsScript>();
        onlineSplits.networkController = scene.onlineRaceNetworkController;
        foreach (var script in new BaseSplitsScript[] { splits.gameObject.AddComponent<SplitsScript>(), onlineSplits })
        {
            script.enabled = false;
            script.trainingController = controller;
            script.approachingPanel = approaching;
            script.splitDistance = distance;
            script.onSplitPanel = onSplit;
            script.resultsGrid = grid;
            script.resultPrefab = rowPrefab;
            script.mainRiderPrefab = mainRowPrefab;
        }

        // The container receives the prefab objects, not their scripts.
        scene.uiContainer.resultsWrapperPrefab = go;
        scene.uiContainer.splitsWrapperPrefab = splits.gameObject;
    }

    /// <summary>
    /// A result row: its background, rank, name, time, gap and avatar (on its background).
    /// </summary>
    private static Result ResultView(GameObject row)
    {
        // Every text is a direct child of the row, and the avatar image goes under the avatar
        // background rather than the row.
        var view = new Result
        {
            background = row.AddComponent<Image>(),
            userRank = Add<Text>("Rank", row),
            userName = Add<Text>("Name", row),
            userTime = Add<Text>("Time", row),
            userTimeDifference = Add<Text>("Difference", row),
            avatarBackground = Add<Image>("AvatarBackground", row)
        };
        view.userAvatar = Add<Image>("Avatar", view.avatarBackground.gameObject);
        return view;
    }

    private static GameObject SplitRow<T>(string name, GameObject prefabs) where T : RiderSplitResult
    {
        var row = Add<T>(name, prefabs);
        row.view = ResultView(row.gameObject);
        // Only split rows hide the gap text; the dialog rows built by ResultView alone keep it.
        row.view.userTimeDifference.gameObject.SetActive(false);
        return row.gameObject;
    }
}
