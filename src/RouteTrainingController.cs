/*
 * Runs a route ride in a Unity scene: it builds or loads the route, can play a route video, and
 * keeps the video, the 3D camera, the rider avatars and the trainer resistance matched to where
 * the main rider is. Initialize hands off to InitializeAfterSceneLoaded and then
 * InitializeAfterVideoInfoLoaded, and only the last sets Initialized; Update does nothing until
 * then. Each frame Update derives the video frame from playback time and moves the camera to it.
 * It then lays out avatars in lanes, manages two ghost riders and tunes video speed so the camera
 * stays behind the rider. Destroy cancels a running initialization and tears everything down.
 */
using UnityEngine;
using NLog;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;
using System;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using System.Globalization;
using Assets.VideoInterpolator.Scripts;
using RenderHeads.Media.AVProVideo;
using Assets.Scripts.UI;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using System.IO;

/// <summary>
/// Provides training using route
/// </summary>
public class RouteTrainingController : BaseTrainingController<RouteRealRider>
{
    /// <summary>
    /// Largest gap in metres between the camera's route distance and the rider's follow point
    /// before UpdateVideoPlaybackSpeed seeks instead of adjusting speed. Less twice the follow
    /// distance, it is also the frame lead the camera may have over the rider.
    /// </summary>
    private const float MaxCameraDistanceError = 40f; //m
    /// <summary>
    /// Base cap on video playback speed. UpdateVideoPlaybackSpeed adds half the graphics quality
    /// level, so level 2 allows 2.25.
    /// </summary>
    private const float MaxPlaybackSpeed = 1.25f;
    /// <summary>
    /// A seek is refused within this many seconds of the last completed seek, so repeated large
    /// errors do not trigger a chain of seeks.
    /// </summary>
    private const float MinVideoSkipInterval = 5f; //sec
    /// <summary>
    /// Minimum seconds between playback speed changes. A completed seek also restarts this
    /// interval.
    /// </summary>
    private const float MinVideoPlaybackChangeInterval = 0.1f; //sec
    /// <summary>
    /// Metres the camera sits behind the main rider for each CameraDistance setting. The Me value
    /// of zero puts the camera at the rider, and Update then hides the rider's own avatar.
    /// </summary>
    private const float CameraFollowDistanceNear = 6f;
    private const float CameraFollowDistanceFar = 11f;
    private const float CameraFollowDistanceMe = 0f;
    /// <summary>
    /// Scene loaded additively from the AR asset bundle and unloaded again by Destroy.
    /// </summary>
    private const string RouteSceneName = "route_scene";
    /// <summary>
    /// Starting lane width for each avatar. DetectRidersCollisions narrows it when many lanes are
    /// in use.
    /// </summary>
    private const float DefaultLaneWidth = 0.7f;
    private const float DefaultLaneCount = 6;
    /// <summary>
    /// Power sent once a second to every real rider's trainer while the training is paused.
    /// </summary>
    private const float PausePowerResistance = 100f;

    [Header("Route training controller")]
    public VideoPlayer videoPlayer;
    /// <summary>
    /// Draws the video and can interpolate frames. Its Initialized flag gates the end of video
    /// setup and the work in UpdateVideo.
    /// </summary>
    public VideoInterpolator videoInterpolator;
    public MediaPlayer mediaPlayer;
    public UIContainer uiContainer;
    public GameObject malePrefab;
    public GameObject femalePrefab;
    public GameObject ghostPrefab;
    public GameObject mapPrefab;
    public GameObject roadSignControllerPrefab;
    public TrainingPagerController trainingPagerController;

    [Header("Ghosts - test")]
    public bool showGhostRiders;
    /// <summary>
    /// Target powers for the leading (1) and trailing (2) ghost. UpdateGhostRiders writes them, and
    /// as public fields they are visible in the inspector.
    /// </summary>
    public float targetGhostPower1;
    public float targetGhostPower2;

    [Header("Materials")]
    public Material zDepthMaterial;
    public Material zDepthShadowsMaterial;

    /// <summary>
    /// Route component the ride uses. It is set in Initialize and cleared in Destroy.
    /// </summary>
    private Route route;
    /// <summary>
    /// Data passed to Initialize. Most properties below return false or a default while it is null.
    /// </summary>
    private SetRouteData routeData;
    /// <summary>
    /// Bundle loaded for AR routes. Destroy unloads it together with the objects loaded from it.
    /// </summary>
    private AssetBundle assetBundle;
    private MapController mapController;
    private StatisticsScript statisticsScript;
    private RoadSignController roadSignController;
    /// <summary>
    /// Throttle timestamps. DateTime.MinValue makes the first check pass at once, and
    /// InitializeAfterSceneLoaded resets them for each new route.
    /// </summary>
    private DateTime lastPlaybackSpeedChange = DateTime.MinValue;
    private DateTime lastTargetGhostPowerUpdate = DateTime.MinValue;
    private DateTime lastGhostPowerUpdate = DateTime.MinValue;
    private DateTime lastDetectRiderTitlesCollisions = DateTime.MinValue;
    private DateTime lastRiderGameObjectEnableCheck = DateTime.MinValue;
    /// <summary>
    /// VideoFrame of the previous frame, saved in Update before the new value is computed.
    /// </summary>
    private float prevVideoFrame = 0f;
    private double updateCameraTimestamp = 0;
    /// <summary>
    /// Target speed from UpdateVideoPlaybackSpeed. Zero makes UpdateVideoPlayback pause the video.
    /// </summary>
    private float videoPlaybackSpeed = 0f;
    /// <summary>
    /// Time of the last completed seek. The default value lets the first seek through.
    /// </summary>
    private DateTime lastSeekFinished;
    /// <summary>
    /// Index of the last frame the player reported ready. UpdateCamera falls back to it when the
    /// time-based frame drifts.
    /// </summary>
    private int lastRenderedFrame;

    /// <summary>
    /// Riders of each kind, and for AR routes only their avatar controllers, all keyed by rider ID.
    /// Real riders themselves live in the base class's realRiders.
    /// </summary>
    private Dictionary<int, RouteRiderController> realRiderControllers = new Dictionary<int, RouteRiderController>();
    private Dictionary<int, RouteNetRider> netRiders = new Dictionary<int, RouteNetRider>();
    private Dictionary<int, RouteRiderController> netRiderControllers = new Dictionary<int, RouteRiderController>();
    private Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
    private Dictionary<int, RouteRiderController> ghostRiderControllers = new Dictionary<int, RouteRiderController>();
    private Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
    private Dictionary<int, RouteRiderController> virtualRiderControllers = new Dictionary<int, RouteRiderController>();

    /// <summary>
    /// Percent of uphill slope sent to trainers outside race mode; see SendSlope.
    /// </summary>
    public float RealityLevel { get; set; } = 100f;

    public Route Route { get { return route; } }

    public SplitResult[] Splits { get; private set; }

    /// <summary>
    /// Results of the last split, sorted by position in SetSplits. It is null when no splits are
    /// set.
    /// </summary>
    public UserSplitResult[] Records { get { return Splits?.LastOrDefault()?.results; } }

    /// <summary>
    /// Set only at the end of InitializeAfterVideoInfoLoaded and cleared at the end of Destroy.
    /// Update and LateUpdate do nothing while it is false.
    /// </summary>
    public bool Initialized { get; private set; }

    /// <summary>
    /// True from Initialize until setup completes or exits early. Destroy waits on it.
    /// </summary>
    public bool Initializing { get; private set; }

    public bool Destroying { get; private set; }

    /// <summary>
    /// Set by Destroy while it waits for initialization. The setup coroutines check it at each wait
    /// point and stop.
    /// </summary>
    public bool Canceling { get; private set; }

    public bool AutoStopped { get; private set; }

    /// <summary>
    /// In race mode pausing is refused, auto-pause is ignored and the full slope is sent.
    /// </summary>
    public bool RaceMode { get { return routeData != null ? routeData.race : false; } }

    public bool OnlineRace { get { return routeData != null ? routeData.onlineRaceId != 0 : false; } }

    /// <summary>
    /// Parses the start time with invariant culture in the exact form year-month-day
    /// hour:minute:second.
    /// </summary>
    public DateTime? OnlineRaceStartUTC { get { return DateTime.ParseExact(routeData?.onlineRaceStart, "yyyy-MM-dd HH\\:mm\\:ss", CultureInfo.InvariantCulture); } }

    public bool IsVideoActive { get; private set; }

    public bool IsMapActive { get { if (mapController == null) return false; return mapController.IsActive; } }

    public bool IsStatisticsActive { get; private set; }

    /// <summary>
    /// Once a route exists, its own flag decides. Before that, a route counts as AR when it has
    /// video and an asset file path.
    /// </summary>
    public bool IsAR { get
        {
            if (routeData == null) return false;
            if (route != null) return route.IsAR;
            return HasVideo && !string.IsNullOrEmpty(routeData.routeAssetFilePath);
        } }

    public SetRouteData RouteData { get { return routeData; } }

    /// <summary>
    /// Video needs a non-empty URL and at least one video point.
    /// </summary>
    public bool HasVideo { get
        {
            if (routeData == null)
                return false;
            if (routeData.videoPoints == null || routeData.videoPoints.Length == 0)
                return false;
            return !string.IsNullOrEmpty(routeData.videoUrl);
        } }

    /// <summary>
    /// Seconds since the online race start, measured by the shared UTC time source. It is negative
    /// before the start and zero when this is not an online race.
    /// </summary>
    public float OnlineRaceTime { get
        {
            if (!OnlineRace)
                return 0f;
            return (float)MPCommon.UtcTimeSource.Now.Subtract(OnlineRaceStartUTC.Value).TotalSeconds;
        } }

    /// <summary>
    /// float.MinValue marks the value as unset. The setter keeps only the first value, so the
    /// finish time Update writes every frame after the finish stays at the first one.
    /// </summary>
    private float onlineRaceFinishTime = float.MinValue;
    public float OnlineRaceFinishTime {
        get { return onlineRaceFinishTime; }
        set {
            if (onlineRaceFinishTime == float.MinValue)
                onlineRaceFinishTime = value;
        } }

    /// <summary>
    /// URLs starting with http in any letter case, https included, are streamed. Any other location
    /// counts as downloaded.
    /// </summary>
    public VideoSource VideoSource { get
        {
            if (!HasVideo)
                return VideoSource.None;
            if (routeData.videoUrl.ToLower().StartsWith("http"))
                return VideoSource.Stream;
            return VideoSource.Download;
        } }

    private void PlayVideo() {
        videoPlayer.Play();
    }
    private void PauseVideo() {
        videoPlayer.Pause();
    }
    private void StopVideo() {
        videoPlayer.Stop();
    }

    public float VideoTime { get { return (float)videoPlayer.time; } }

    public float VideoPlaybackSpeed { get { return videoPlayer.playbackSpeed; } }

    // Video frame that played on device
    public float VideoFrame { get; private set; }

    // Corrected video frame - think about it as video frame that camera in video world is looking on
    public float CameraFrame { get { return Mathf.Max(0, VideoFrame - route.frameOffset); } }

    protected override void Start() {
        base.Start();
    }

    /// <summary>
    /// Auto-stop finishes and saves the ride in every mode. Auto-pause and auto-resume act only
    /// when the autoPause setting is on and race mode is off, and resume is held back while the
    /// main rider is at the finish.
    /// </summary>
    protected override void MainRider_OnPedalingChanged(PedalingChange change) {
        base.MainRider_OnPedalingChanged(change);
        if (change.ChangeType == PedalingChangeType.AutoStop) {
            // Stop training and save
            logger.Info("Training auto stopped");
            AutoStopped = true;
            FinishRide();
            return;
        }

        if (!settingsController.Settings.autoPause || RaceMode)
            return;
        if (change.ChangeType == PedalingChangeType.AutoPause && Training.IsRunning) {
            PauseRide();
        }
        else if (change.ChangeType == PedalingChangeType.AutoResume && Training.IsPaused && !MainRider.IsAtFinish) {
            ResumeRide();
        }
    }

    /// <summary>
    /// Deletes the main training file of each real rider whose file exists on disk.
    /// </summary>
    public void DeleteActivities() {
        foreach (var rider in realRiders.Values) {
            if (rider != null) DeleteActivity(rider);
        }
    }

    private void DeleteActivity(RealRider rider) {
        var path = rider.MainTrainingFilePath;
        if (File.Exists(path)) {
            logger.Info($"Delete activity filepath={path}");
            File.Delete(path);
        }
    }

    /// <summary>
    /// Loads a bundle from disk. Any exception is logged, and null is then given in both the return
    /// value and the out parameter.
    /// </summary>
    private AssetBundle LoadAssetFile(string path, out AssetBundle bundle) {
        try {
            bundle = AssetBundle.LoadFromFile(path);
            return bundle;
        }
        catch (Exception e) {
            bundle = null;
            logger.Error(e, "Asset file load failed");
            return null;
        }
    }

    /// <summary>
    /// Starts a route once; a call while initializing or already initialized returns at once. There
    /// are three paths: a Route already in the scene, an AR route loaded from an asset bundle into
    /// an additive scene, or a new empty Route object. Initialized becomes true only at the end of
    /// InitializeAfterVideoInfoLoaded, which runs as its own coroutine, so this coroutine can end
    /// before setup is done.
    /// </summary>
    public IEnumerator Initialize(SetRouteData data) {
        if (Initialized || Initializing)
            yield break;

        Initializing = true;
        routeData = data;
        AutoStopped = false;
        // Pages are created first so that SetStatisticsActive can find its page later in setup.
        trainingPagerController.CreatePages();

        route = FindObjectOfType<Route>();
        if (route != null) {
            yield return StartCoroutine(InitializeAfterSceneLoaded());
        }
        else
        if (IsAR) {
            uiContainer.ShowLoadingInfoText("loading asset...");
            // Yielding one frame lets the loading text render before the blocking file load.
            yield return null;
            yield return LoadAssetFile(data.routeAssetFilePath, out assetBundle);
            if (assetBundle != null) {
                // The bundle's scene is added to the open scene. The loop waits frame by frame
                // until it has loaded, then the Route it contains is looked up.
                AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(RouteSceneName, LoadSceneMode.Additive);
                while (!asyncLoad.isDone) {
                    yield return null;
                }
                route = FindObjectOfType<Route>();
                // Every failure path clears Initializing, so that Destroy, which waits on that
                // flag, can proceed.
                if (route == null) {
                    uiContainer.ShowErrorDialog("AR asset file loading error.", () => { messagingController.Quit(); });
                    Initializing = false;
                    yield break;
                }
                yield return StartCoroutine(InitializeAfterSceneLoaded());
            }
            else {
                uiContainer.ShowErrorDialog("AR asset file loading error.", () => { messagingController.Quit(); });
                Initializing = false;
                yield break;
            }
        }
        else {
            // Non-AR routes without a scene get an empty Route object, which LoadRouteData then
            // fills.
            GameObject routeGameObject = new GameObject("Route");
            route = routeGameObject.AddComponent<Route>();
            yield return StartCoroutine(InitializeAfterSceneLoaded());
        }
    }

    // called whenever in static asset file but also in dynamically downloaded route asset file
    private IEnumerator InitializeAfterSceneLoaded() {
        // Checks Canceling at each wait point so Destroy can stop setup. Each early exit clears
        // Initializing.
        if (Initialized)
            yield break;

        if (Canceling) {
            Initializing = false;
            yield break;
        }

        uiContainer.ShowLoadingInfoText("loading route...");
        yield return null;
        route.LoadRouteData(routeData);

        // Resets per-route state so the next route starts at full reality level with all throttles
        // open.
        RealityLevel = 100f;
        lastPlaybackSpeedChange = DateTime.MinValue;
        lastTargetGhostPowerUpdate = DateTime.MinValue;
        lastGhostPowerUpdate = DateTime.MinValue;
        lastDetectRiderTitlesCollisions = DateTime.MinValue;
        videoPlaybackSpeed = 0f;

        // find video playback speed by video meatadata or default is 0
        if (HasVideo && routeData.useOpticalFlow) {

            // Optical flow needs the video's original resolution and displacement from its MP4
            // metadata. The read runs as a task that is polled once per frame for up to 10
            // seconds, or until Canceling is set.
            string videoUrl = routeData.videoUrl;

            uiContainer.ShowLoadingInfoText("reading video metadata...");
            yield return null;

            DateTime startTime = DateTime.UtcNow;
            bool timedOut = false;

            Mp4Reader.VideoInfoReader reader = new Mp4Reader.VideoInfoReader(videoUrl);
            Task<RouteVideoInfo> task = reader.ReadVideoInfo();
            while (!task.IsCompleted) {
                if (DateTime.UtcNow.Subtract(startTime).TotalSeconds > 10) {
                    timedOut = true;
                    break;
                }
                if (Canceling) {
                    Initializing = false;
                    yield break;
                }
                yield return null;
            }

            // Result and Error are read even after a timeout. Anything other than a result with no
            // error takes the failure branch.
            RouteVideoInfo videoInfo = reader.Result;
            Exception error = reader.Error;
            if (videoInfo != null && error == null) {
                logger.Debug($"Video metadata loaded.");
                videoInterpolator.videoResolution = new Vector2Int(videoInfo.ow, videoInfo.oh);
                videoInterpolator.displacement = videoInfo.di;
                // The next stage is started, not awaited, so this coroutine returns before setup
                // finishes.
                StartCoroutine(InitializeAfterVideoInfoLoaded());
            } else {
                // The logged message is "timeout", the reader's error message, or empty.
                var errorString = timedOut ? "timeout" : error != null ? error.Message : string.Empty;
                logger.Debug($"Video metadata loading failed: {errorString}");
                // A streamed video falls back to the same URL without the _ar suffix and without
                // optical flow. A downloaded video has no fallback, and the error dialog's action
                // calls Quit.
                if (VideoSource == VideoSource.Stream) {
                    // so we can continue without video metadata but without optical flow, start playground using AVPro player
                    routeData.videoUrl = routeData.videoUrl.Replace("_ar.mp4", ".mp4");
                    routeData.useOpticalFlow = false;
                    StartCoroutine(InitializeAfterVideoInfoLoaded());
                } else {
                    uiContainer.ShowErrorDialog("Video metadata loading error.", () => { messagingController.Quit(); });
                    Initializing = false;
                    yield break;
                }
            }
        } else {
            StartCoroutine(InitializeAfterVideoInfoLoaded());
        }
    }

    /// <summary>
    /// Prepares the video and waits for the interpolator, creates road signs for AR routes,
    /// initializes the UI and rebuilds the route meshes, then sets Initialized.
    /// </summary>
    private IEnumerator InitializeAfterVideoInfoLoaded() {

        if (Canceling) {
            Initializing = false;
            yield break;
        }

        if (HasVideo) {
            uiContainer.ShowLoadingInfoText("loading video...");
            yield return null;

            // Event handlers are attached before Prepare so prepareCompleted cannot be missed.
            // Destroy detaches the same four.
            videoInterpolator.enabled = true;
            lastRenderedFrame = 0;
            videoPlayer.gameObject.SetActive(true);
            videoPlayer.url = routeData.videoUrl;
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += VideoPlayer_frameReady;

            videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            videoPlayer.errorReceived += VideoPlayer_ErrorReceived;
            videoPlayer.Prepare();

            // prepareCompleted starts playback at half speed. This loop waits until the
            // interpolator reports that it is ready.
            while (!videoInterpolator.Initialized) {
                if (Canceling) {
                    Initializing = false;
                    yield break;
                }
                yield return null;
            }

            // Without metadata the resolution is still zero, so it is taken from the
            // interpolator's texture.
            if (videoInterpolator.videoResolution == Vector2Int.zero)
                videoInterpolator.videoResolution = videoInterpolator.TextureResolution;

            SetVideoActive(true);
        }

        if (IsAR) {
            var roadSignControllerGameObject = Instantiate(roadSignControllerPrefab, transform);
            roadSignController = roadSignControllerGameObject.GetComponent<RoadSignController>();
            roadSignController.Initialize(this);
        }

        uiContainer.ShowLoadingInfoText("initializing UI...");
        yield return null;
        // The map starts shown only when there is no video to show instead.
        SetMapActive(!HasVideo);
        SetStatisticsActive(false);
        uiContainer.Initialize();

        zDepthMaterial.SetFloat("_Transparency", 0f);

        uiContainer.ShowLoadingInfoText("initializing route mesh...");
        yield return null;
        // Every renderer under the route stops casting shadows. Meshes named RouteMesh# are also
        // rebuilt to follow the camera path.
        MeshRenderer[] trajectoryRenderers = route.GetComponentsInChildren<MeshRenderer>();
        foreach (var tr in trajectoryRenderers) {
            tr.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            if (tr.gameObject.name.StartsWith("RouteMesh#")) {
                tr.GetComponent<MeshRenderer>().material = zDepthShadowsMaterial;

                // Vertices come in pairs. Each pair is moved to the camera pose of the frame
                // stored in its uv2 y value, and a third vertex is added further left, so the
                // vertex array grows by half.
                Mesh mesh = tr.gameObject.GetComponent<MeshFilter>().sharedMesh;
                Vector2[] uvs = mesh.uv2; // first channel contains color (r), triangle flag (g), z placement
                Vector3[] vertices = mesh.vertices;
                int vc = vertices.Length; // vc must be an even number
                // Example: with vc = 8 the array grows to 12, and the pair at i = 4 also writes
                // vertex 10.
                Array.Resize(ref vertices, vc + vc / 2);
                int[] indices = mesh.GetIndices(0);
                int ic = indices.Length;
                // Room for the added triangles is appended after the existing ic indices.
                Array.Resize(ref indices, ic * 2);

                for (int i = 0; i < vc; i += 2) {

                    int frame = (int)uvs[i].y;
                    float cameraDistance = Route.GetDistanceForFrame(frame);
                    float cameraFrame = Route.GetFrameForDistance(cameraDistance);
                    Quaternion cameraRotation = Route.GetCameraRotation(cameraFrame);
                    Vector3 cameraPosition = Route.GetCameraPosition(cameraFrame, Route.filteredCameraPositions);

                    float scaleY = 0.96f;

                    // All three vertices sit routeYOffset times 0.96 below the camera along its
                    // down axis. The second vertex is also offset right by twice the route scale,
                    // and the added one left by four times it.
                    vertices[i] = cameraPosition + cameraRotation * ((-Vector3.up) * Route.routeYOffset * scaleY);
                    vertices[i + 1] = cameraPosition + cameraRotation * ((Vector3.right * Route.scale * 2) + (-Vector3.up) * Route.routeYOffset * scaleY);
                    vertices[i / 2 + vc] = cameraPosition + cameraRotation * ((Vector3.left * Route.scale * 4) + (-Vector3.up) * Route.routeYOffset * scaleY);

                    // From the second pair on, two triangles join this pair's first vertex, the
                    // previous pair's first vertex and their two added left vertices. For i = 2
                    // the triangles are (2, 0, vc) and (2, vc, vc + 1).
                    if (i > 0) {
                        indices[ic + (i / 2 - 1) * 6] = i;
                        indices[ic + (i / 2 - 1) * 6 + 1] = i - 2;
                        indices[ic + (i / 2 - 1) * 6 + 2] = i / 2 + vc - 1;

                        indices[ic + (i / 2 - 1) * 6 + 3] = i;
                        indices[ic + (i / 2 - 1) * 6 + 4] = i / 2 + vc - 1;
                        indices[ic + (i / 2 - 1) * 6 + 5] = i / 2 + vc;
                    }
                }
                mesh.vertices = vertices.ToArray();
                mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
                mesh.RecalculateBounds();

                // The collider is removed after the mesh has been reshaped.
                MeshCollider mc = tr.gameObject.GetComponent<MeshCollider>();
                Destroy(mc);
            }
        }

        Initialized = true;
        Initializing = false;
    }

    /// <summary>
    /// Sorts each split's results by position. A null results array stays null.
    /// </summary>
    public void SetSplits(SplitResult[] splits) {
        Splits = splits;
        foreach (var s in splits)
            s.results = s.results?.OrderBy(r => r.position).ToArray();
    }

    /// <summary>
    /// Records the index of each frame the player reports ready. UpdateCamera uses it to correct
    /// drift.
    /// </summary>
    private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx) {
        if (route == null) return;
        lastRenderedFrame = (int)frameIdx;
    }

    /// <summary>
    /// Also restarts the speed-change throttle, so speed changes wait 0.1 s after a seek.
    /// </summary>
    private void VideoPlayer_seekCompleted(VideoPlayer source) {
        lastSeekFinished = DateTime.UtcNow;
        lastPlaybackSpeedChange = DateTime.UtcNow;
    }

    /// <summary>
    /// Playback starts at half speed once the video is prepared. UpdateVideoPlayback later sets the
    /// real speed or pauses it.
    /// </summary>
    private void VideoPlayer_prepareCompleted(VideoPlayer source) {
        videoPlayer.playbackSpeed = 0.5f;
        PlayVideo();
    }

    /// <summary>
    /// Every player error ends in an error dialog whose action quits. On Windows 7 with an _hd or
    /// _hd_ar video, the message also suggests a lower quality.
    /// </summary>
    private void VideoPlayer_ErrorReceived(VideoPlayer source, string message) {
        logger.Error("VideoPlayer error: {0}", message);
        if (UnityEngine.SystemInfo.operatingSystem.ToLower().StartsWith("windows 7")) {
            // On Windows 7 HD quality videos can not playback if GPU video decode not supported.
            if (routeData.videoUrl.ToLower().EndsWith("_hd.mp4") || routeData.videoUrl.ToLower().EndsWith("_hd_ar.mp4")) {
                uiContainer.ShowErrorDialog("Video loading error." + Environment.NewLine +
                    "HD Video quality sometimes not supported on Windows 7. Try use non-HD video quality.", () => { messagingController.Quit(); });
                return;
            }
        }
        uiContainer.ShowErrorDialog("Video loading error.", () => { messagingController.Quit(); });
    }

    /// <summary>
    /// Tears down a route; a second call while destroying returns at once. It first keeps Canceling
    /// set until any running initialization exits. It then unloads the AR scene or destroys the
    /// Route object and unloads the bundle. Next it detaches the video events and destroys the map,
    /// road signs, pages and UI. Finally, through Reset, it removes the ghost, net and virtual
    /// riders.
    /// </summary>
    public IEnumerator Destroy() {
        if (Destroying)
            yield break;

        while (Initializing) {
            Canceling = true;
            yield return null;
        }
        Canceling = false;

        Destroying = true;
        if (IsAR) {
            Scene routeScene = SceneManager.GetSceneByName(RouteSceneName);
            if (routeScene.isLoaded) {
                AsyncOperation unloadOperation = SceneManager.UnloadSceneAsync(RouteSceneName);
                while (!unloadOperation.isDone) {
                    yield return null;
                }
            }
        }
        else {
            if (route != null)
                Destroy(route.gameObject);
        }

        // unload asset bundle
        if (assetBundle != null) {
            // Unload(true) also destroys the objects loaded from the bundle. UnloadUnusedAssets
            // then frees assets that nothing references any more.
            assetBundle.Unload(true);
            assetBundle = null;
            // indicate dependeces removal so we can unload 
            AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
            while (!unloadOperation.isDone) {
                yield return null;
            }
        }

        // The handlers were attached only when there was video, so they are detached under the
        // same check.
        if (HasVideo) {
            videoPlayer.Stop();
            videoPlayer.frameReady -= VideoPlayer_frameReady;
            videoPlayer.prepareCompleted -= VideoPlayer_prepareCompleted;
            videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
            videoPlayer.errorReceived -= VideoPlayer_ErrorReceived;
        }
        videoInterpolator.enabled = false;
        if (mapController != null)
            Destroy(mapController.gameObject);

        if (roadSignController != null)
            Destroy(roadSignController.gameObject);

        trainingPagerController.DestroyPages();
        uiContainer.Destroy();
        Reset();
        route = null;
        Splits = null;

        // Forces a collection and waits for finalizers once everything has been released.
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Initialized = false;
        Destroying = false;
    }

    /// <summary>
    /// Besides the base reset, removes every ghost, net and virtual rider along with its avatar.
    /// </summary>
    public override void Reset() {
        base.Reset();
        RemoveGhostRiders();
        RemoveNetRiders();
        RemoveVirtualRiders();
    }

    /// <summary>
    /// Does nothing until initialization completes. Order matters here. The finish is handled
    /// first. VideoFrame is then computed from playback time before the camera, lanes and
    /// visibility use CameraFrame. Resistance and playback speed are updated last.
    /// </summary>
    protected override void Update() {
        if (!Initialized)
            return;

        base.Update();

        // At the finish, a race is finished and, for online races, its finish time is recorded.
        // Outside race mode the ride is only paused.
        if (MainRider != null && MainRider.IsAtFinish) {
            if (RaceMode) {
                if (!Training.IsFinished)
                    FinishRide();
                if (OnlineRace)
                    OnlineRaceFinishTime = OnlineRaceTime;
            }
            else {
                if (!Training.IsPaused)
                    PauseRide();
            }
        }

        if (HasVideo) {
            prevVideoFrame = VideoFrame;
            // Example: 12.5 s of video at 30 fps gives frame 375.
            VideoFrame = VideoTime * (route.VideoFps);
            UpdateVideo();
        }
        
        if (IsAR) {
            UpdateCamera();

            // avoid showing my bike on screen
            if (MainRider != null) {
                // The main avatar is shown only when the camera follows from behind and the video
                // is shown.
                float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
                bool enableMyRider = cameraFollowDistance > 0 && IsVideoActive;
                RouteRiderController controller = realRiderControllers[MainRider.ID];
                controller.gameObject.SetActive(enableMyRider);
            }

            UpdateGhostRiders();

            // Route distance of the camera's frame. It is the reference point for lane layout and
            // avatar visibility.
            float distanceFromStart = route.GetDistanceForFrame(CameraFrame);
            DetectRidersCollisions(distanceFromStart);

            CheckRidersGameObjectsEnable(distanceFromStart);

            // Title occlusion is checked at most once every 2 seconds.
            if (DateTime.UtcNow.Subtract(lastDetectRiderTitlesCollisions).TotalSeconds > 2)
                DetectRiderTitlesCollisions();
        }

        UpdateResistance();
        UpdateVideoPlayback();
    }

    protected override void LateUpdate() {

        if (!Initialized)
            return;

        base.LateUpdate();
    }

    /// <summary>
    /// Resistance messages also go out from the background update.
    /// </summary>
    protected override void UpdateOnBackground() {
        base.UpdateOnBackground();
        UpdateResistance();
    }

    private void UpdateCamera() {
        // When the time-based frame is more than 10 frames away from the last frame the player
        // reported ready, VideoFrame is set to that frame so the camera matches the picture; for
        // example, 400 against 385 becomes 385. The camera transform and projection are then set
        // from CameraFrame.
        double timeNow = UnixTimestamp.Now;

        // Try to fix video buffering
        if (Math.Abs(VideoFrame - lastRenderedFrame) > 10)
            VideoFrame = lastRenderedFrame;

        route.SetCameraTransform(CameraFrame, Camera.main.transform);
        route.SetCameraProjection(CameraFrame, Camera.main, false);

        updateCameraTimestamp = timeNow;
    }

    private void UpdateVideo() {
        // Keeps the video quad just beyond the near clip plane.
        videoInterpolator.transform.localPosition = new Vector3(0, 0, Camera.main.nearClipPlane + 0.1f);
        if (!videoInterpolator.Initialized)
            return;

        // Frame interpolation runs only when the videoSmooth setting is on, the route uses optical
        // flow and the video plays slower than real time.
        bool interpolate = settingsController.Settings.videoSmooth
            && routeData.useOpticalFlow
            && VideoPlaybackSpeed < 1.0f;

        videoInterpolator.Interpolate = interpolate;
    }

    /// <summary>
    /// Each message is sent at most once a second: the slope while running, a fixed pause power
    /// while paused.
    /// </summary>
    private void UpdateResistance() {
        if (Training.IsRunning) {
            double messageInterval = messagingController.IntervalFromLastMessageSend("set_slope");
            if (messageInterval >= 1) {
                SendSlope();
            }
        }
        if (Training.IsPaused) {
            double messageInterval = messagingController.IntervalFromLastMessageSend("set_power");
            if (messageInterval >= 1) {
                SendPower(PausePowerResistance);
            }
        }
    }

    /// <summary>
    /// The video plays only while there is video, it is shown and the training runs. Otherwise, or
    /// when the computed speed is zero, it is paused.
    /// </summary>
    private void UpdateVideoPlayback() {
        if (HasVideo && IsVideoActive && Training.IsRunning) {
            UpdateVideoPlaybackSpeed();
            if (videoPlaybackSpeed > 0) {
                videoPlayer.playbackSpeed = videoPlaybackSpeed;
                PlayVideo();
            }
            else {
                PauseVideo();
                logger.Debug("Video paused - playback speed was set to 0");
            }
        }
        else
            PauseVideo();
    }

    /// <summary>
    /// Shows or hides every avatar and the road signs together with the video. Does nothing for
    /// routes without video.
    /// </summary>
    public void SetVideoActive(bool active) {
        if (!HasVideo)
            return;

        IsVideoActive = active;
        foreach (var controller in GetAllRiderControllers().Values) {
            controller.gameObject.SetActive(active);
        }
        if (roadSignController != null)
            roadSignController.SetActive(active);
    }

    /// <summary>
    /// The map is created on first activation only. Deactivating it before then does nothing.
    /// </summary>
    public void SetMapActive(bool active) {
        if (mapController == null && active)
        {
            GameObject mapGameObject = Instantiate(mapPrefab, transform);
            mapGameObject.name = "Map";
            mapController = mapGameObject.GetComponent<MapController>();
            mapController.Initialize(this);
        }
        if (mapController != null)
            mapController.SetActive(active);
    }

    /// <summary>
    /// The statistics script is looked up and initialized the first time the page is activated.
    /// Without a statistics page, only the flag changes.
    /// </summary>
    public void SetStatisticsActive(bool active) {
        IsStatisticsActive = active;
        GameObject statisticsGameObject = trainingPagerController.GetStatisticsPageGameObject();
        if (statisticsGameObject == null)
            return;
        statisticsGameObject.SetActive(active);
        
        if (statisticsScript == null && active)
        {
            statisticsScript = statisticsGameObject.GetComponent<StatisticsScript>();
            statisticsScript.Initialize(this, settingsController.Settings.UnitSystem);
        }
    }

    /// <summary>
    /// Net, ghost and virtual riders are updated one at a time under backgroundLock, so each
    /// rider's Update and LateUpdate run together under the lock.
    /// </summary>
    protected override void UpdateRiders() {
        base.UpdateRiders();

        foreach (var rider in netRiders.Values) {
            lock (backgroundLock) {
                rider.Update();
                rider.LateUpdate();
            }
        }

        foreach (var rider in ghostRiders.Values) {
            lock (backgroundLock) {
                rider.Update();
                rider.LateUpdate();
            }
        }
        
        foreach (var rider in virtualRiders.Values) {
            lock (backgroundLock) {
                rider.Update();
                rider.LateUpdate();
            }
        }
    }

    /// <summary>
    /// Runs at most once every 0.3 s; a negative time difference also passes. Riders other than the
    /// main rider are shown only from 10 m behind to 500 m ahead of the camera. Of those, sorted by
    /// route distance, the first 50 are kept, 30 at quality level 1 and 15 at level 0. Example: at
    /// a camera distance of 1000 m, a rider at 985 m is hidden.
    /// </summary>
    private void CheckRidersGameObjectsEnable(float cameraDistance) {
        if (!IsVideoActive)
            return;

        // Dont' sort rider titles every frame, because labour intensive
        double checkRidersGameObjectsEnableDiff = DateTime.UtcNow.Subtract(lastRiderGameObjectEnableCheck).TotalSeconds;
        if (checkRidersGameObjectsEnableDiff >= 0 && checkRidersGameObjectsEnableDiff <= 0.3)
            return;
        lastRiderGameObjectEnableCheck = DateTime.UtcNow;

        var allRiders = GetAllRiderControllers()
            .Values.Where(x => !ReferenceEquals(x.Rider, MainRider)); // avoid showing me on screen

        List<RouteRiderController> controllersInCameraView = new List<RouteRiderController>();

        foreach (var controller in allRiders) {
            
            bool isInFrontOfCamera = controller.Rider.RouteDistance > cameraDistance - 10 &&
                controller.Rider.RouteDistance < cameraDistance + 500;
            if (isInFrontOfCamera) {
                controllersInCameraView.Add(controller);
            }
            else {
                controller.gameObject.SetActive(false);
            }
        }

        controllersInCameraView.Sort((a, b) => { return a.Rider.RouteDistance.CompareTo(b.Rider.RouteDistance); });

        int maxInByQualityLevel = 50;
        if (settingsController.Settings.graphicsQualityLevel == 1)
            maxInByQualityLevel = 30;
        else if (settingsController.Settings.graphicsQualityLevel == 0)
            maxInByQualityLevel = 15;

        for (int i = 0; i < controllersInCameraView.Count; i++) {
            controllersInCameraView[i].gameObject.SetActive(i < maxInByQualityLevel);
        }
    }

    /// <summary>
    /// Assigns lanes to avatars from 50 m behind to 200 m ahead of the camera that are not at the
    /// finish. The avatars are sorted by lane, then farther first. Each one is pushed right of
    /// every earlier one it overlaps, to that rider's lane plus the overlap, taking the largest
    /// such value.
    /// </summary>
    private void DetectRidersCollisions(float cameraDistance) { // innacurate but dosen't count for race times
        
        var allRiders = GetAllRiderControllers()
            .Values;

        List<RouteRiderController> controllersInCameraView = new List<RouteRiderController>(allRiders
            .Where(x => x.Rider.RouteDistance > cameraDistance - 50 &&
                x.Rider.RouteDistance < cameraDistance + 200 &&
                !x.Rider.IsAtFinish));

        controllersInCameraView.Sort((r1, r2) => {
            int result = r1.Lane.CompareTo(r2.Lane);
            if (result == 0) result = r2.Rider.RouteDistance.CompareTo(r1.Rider.RouteDistance);
            return result;
        });

        float maxLane = 0;

        for (int i = 0; i < controllersInCameraView.Count; i++) {
            var controller = controllersInCameraView[i];
            float newLane = 0;

            for (int j = i - 1; j >= 0; j--) {
                RouteRiderController overlapController = controllersInCameraView[j];
                float overlap = controller.GetCollisionParameter(overlapController);
                if (overlap > 0) {
                    float overlapLane = overlapController.Lane + overlap;
                    newLane = Mathf.Max(overlapLane, newLane);
                }
            }

            // LaneChangeVector ramps by 5 per second toward the target and is capped at the lane
            // gap, or at 1 when the gap is smaller. With no gap it decays back to zero.
            float maxShift = Math.Max(1, Math.Abs(newLane - controller.Lane));
            
            if (newLane > controller.Lane) {
                // move to right
                controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector + Time.deltaTime * 5, -maxShift, maxShift);
            }
            else if (newLane < controller.Lane) {
                // move to left
                controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector - Time.deltaTime * 5, -maxShift, maxShift);
            }
            else if (controller.LaneChangeVector > 0) {
                // slow move back to left
                controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector - Time.deltaTime*5, 0, maxShift);
            }
            else if (controller.LaneChangeVector < 0) {
                // slow move back to right
                controller.LaneChangeVector = Mathf.Clamp(controller.LaneChangeVector + Time.deltaTime*5, -maxShift, 0);
            }

            // The lane moves by the vector times frame time but is clamped between the current
            // lane and the target, so it never overshoots.
            controller.Lane = Mathf.Clamp(controller.Lane + controller.LaneChangeVector * Time.deltaTime, 
                Math.Min(controller.Lane, newLane), Math.Max(controller.Lane, newLane));

            maxLane = Mathf.Max(controller.Lane, maxLane);
        }

        // Lanes are narrowed once the widest lane passes 5: maxLane 10 gives 0.7 × 0.5 = 0.35,
        // while maxLane 4 keeps 0.7.
        float calculatedLaneWidth = DefaultLaneWidth;
        if (maxLane != 0)
            calculatedLaneWidth *= Mathf.Min(5f / maxLane, 1);

        for (int i = 0; i < controllersInCameraView.Count; i++) {
            var controller = controllersInCameraView[i];
            controller.LaneWidth = calculatedLaneWidth;
        }

        for (int i = 0; i < controllersInCameraView.Count; i++) {
            var controller = controllersInCameraView[i];
            
            // LaneCamera falls linearly from 2 at the camera to 0 at 10 m away: 5 m gives 1, and
            // 12 m gives 0.
            float distanceFromCamera = Math.Abs(controller.Rider.RouteDistance - cameraDistance);
            const float maxDistanceFromCamera = 10;
            const float defaultLaneCameraDistance = 2f;

            controller.LaneCamera = Math.Max(defaultLaneCameraDistance / maxDistanceFromCamera * 
                (maxDistanceFromCamera - distanceFromCamera), 0);
        }
    }

    /// <summary>
    /// A title is shown only when its point lies inside the viewport in front of the camera and a
    /// ray from the camera on the title layer first hits that same title. Titles hidden behind
    /// other titles are therefore turned off. The main rider's title is skipped when the camera
    /// sits at the rider.
    /// </summary>
    private void DetectRiderTitlesCollisions() {

        var allControllers = GetAllRiderControllers().Values;
        foreach (var controller in allControllers) {
            if (controller.nameGameObject == null)
                continue;

            bool showTitle = false;

            Vector3 controllerTextPos = controller.nameGameObject.transform.position;
            Vector3 pos = Camera.main.WorldToViewportPoint(controllerTextPos);

            bool isInFrontOfCamera = pos.x > 0 && pos.x < 1 && pos.y > 0 && pos.y < 1 && pos.z > 0;
            float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
            if (isInFrontOfCamera) {
                bool isMe = ReferenceEquals(MainRider, controller.Rider);
                if (!isMe || cameraFollowDistance != 0) {
                    Vector3 cameraPos = Camera.main.transform.position;
                    Vector3 forward = controllerTextPos - cameraPos;
                    Ray ray = new Ray(cameraPos, forward);
                    // The ray reaches 501 times route.scale.
                    const float raysMaxDistance = 500 + 1;
                    float dist = raysMaxDistance * route.scale;
                    if (Physics.Raycast(ray, out RaycastHit hit, dist, controller.titleLayerMask)) {
                        showTitle = hit.transform == controller.nameGameObject.transform;
                    }
                }
            }

            controller.showTitle = showTitle;
        }

        lastDetectRiderTitlesCollisions = DateTime.UtcNow;
    }

    /// <summary>
    /// Keeps the camera cameraFollowDistance metres behind the main rider. Large errors cause a
    /// seek: a camera frame more than MaxCameraDistanceError minus twice the follow distance ahead
    /// of the rider's frame (28 for Near), or a camera more than 40 m from the follow point.
    /// Otherwise, at most every 0.1 s, it predicts one second ahead and recomputes the speed only
    /// when the error would grow.
    /// </summary>
    private void UpdateVideoPlaybackSpeed() {
        IRouteRider rider = MainRider;
        if (rider == null) return;
        float riderFrame = route.GetFrameForDistance(rider.RouteDistance);
        float distance = route.GetDistanceForFrame(CameraFrame);

        float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);

        // Example: a rider at 500 m with Near gives a follow point of 494 m. Near the start the
        // value is floored at 0.
        float cameraDistance = Math.Max(0, rider.RouteDistance - cameraFollowDistance);
        float diff = MaxCameraDistanceError - cameraFollowDistance * 2;
        if (CameraFrame > riderFrame + diff) {
            SkipVideoToDistance(cameraDistance);
            return;
        }

        if (Math.Abs(distance - cameraDistance) > MaxCameraDistanceError) {
            SkipVideoToDistance(cameraDistance);
            return;
        }

        double timeSpanDiff = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange).TotalSeconds;
        if (timeSpanDiff >= 0 && timeSpanDiff < MinVideoPlaybackChangeInterval)
            return;

        // frameSpan is one second: in it the rider moves Speed metres and the camera moves
        // playback speed times VideoFps frames.
        float frameSpan = 1;
        float riderSpan = frameSpan * rider.Speed;
        float futureDistance = cameraDistance + riderSpan;
        float cameraFutureFrame = CameraFrame + frameSpan * videoPlaybackSpeed * route.VideoFps;
        float futureCameraDistance = route.GetDistanceForFrame(cameraFutureFrame);
        float accumulatedDistanceError = futureDistance - futureCameraDistance;

        if (Math.Abs(accumulatedDistanceError) > Math.Abs(distance - cameraDistance)) {
            // Add to playback speed so that distance for current video playback camera frame + interval is equal to rider distance at that time
            float rFutureFrame = route.GetFrameForDistance(rider.RouteDistance + riderSpan);
            float videoSpeed = route.AverageVideoSpeed(riderFrame, rFutureFrame);
            float vps = videoSpeed != 0 ? rider.Speed / videoSpeed : 0f; // video playback speed
            float vFrame = route.GetFrameForDistance(cameraDistance);
            float frameDiff = vFrame - CameraFrame;
            float frameCorrection = frameDiff / 2;
            vps += frameCorrection / route.VideoFps;
            float maxPlaybackSpeed = MaxPlaybackSpeed;
            maxPlaybackSpeed += (settingsController.Settings.graphicsQualityLevel) / 2f;
            vps = Mathf.Clamp(vps, 0, maxPlaybackSpeed);
            // The throttle restarts only when the speed actually changes.
            if (vps != videoPlaybackSpeed) {
                videoPlaybackSpeed = vps;
                lastPlaybackSpeedChange = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Seeks are dropped within MinVideoSkipInterval of the last completed seek. Example: frame 900
    /// at 30 fps seeks to 30 s.
    /// </summary>
    public void SkipVideoToFrame(long frame) {
        var diff = DateTime.UtcNow.Subtract(lastSeekFinished);
        if (diff.TotalSeconds >= 0 && diff.TotalSeconds < MinVideoSkipInterval)
            return;
        videoPlayer.time = frame / (double)route.VideoFps;
    }

    /// <summary>
    /// The frame is cut to a whole number before seeking.
    /// </summary>
    public void SkipVideoToDistance(float distance) {
        float frame = route.GetFrameForDistance(distance);
        SkipVideoToFrame((int)frame);
    }

    public override void StartRide() {
        base.StartRide();
    }

    public override void PauseRide() {
        // dont' change training state if training is in race mode
        if (RaceMode)
            return;
        
        base.PauseRide();
    }

    public override void ResumeRide() {
        base.ResumeRide();
    }

    public override void FinishRide() {
        base.FinishRide();
    }

    /// <summary>
    /// Real and virtual riders return to the start and ghosts are removed. UpdateGhostRiders adds
    /// new ghosts once the rider passes 100 m again.
    /// </summary>
    public void RestartTraining() {
        foreach (var kv in realRiders) {
            kv.Value.BackToStart();
        }
        foreach (var kv in virtualRiders) {
            kv.Value.BackToStart();
        }
        RemoveGhostRiders();
        ResumeRide();
    }

    /// <summary>
    /// The rider is initialized with the training and route before the base adds it. The main rider
    /// gets MainRiderColor, and others get the least used color. AR routes also get an avatar,
    /// hidden unless the video is shown.
    /// </summary>
    public override bool AddRealRider(RouteRealRider rider) {
        rider.Initialize(Training, route);
        bool added = base.AddRealRider(rider);
        if (added) {
            rider.Color = rider == MainRider ? MainRiderColor : GetNextRiderColor();
            if(IsAR) {
                GameObject riderGameObject = Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
                riderGameObject.SetActive(IsVideoActive);
                var controller = riderGameObject.GetComponent<RouteRiderController>();
                controller.Rider = rider;
                controller.Lane = 0;
                controller.LaneWidth = DefaultLaneWidth;
                realRiderControllers.Add(rider.ID, controller);
            }
        }
        return added;
    }

    /// <summary>
    /// The avatar is looked up and destroyed whether or not the base removed a rider.
    /// </summary>
    public override void RemoveRealRider(int ID) {
        base.RemoveRealRider(ID);
        if (realRiderControllers.TryGetValue(ID, out var controller)) {
            Destroy(controller.gameObject);
            realRiderControllers.Remove(ID);
        }
    }

    /// <summary>
    /// Refuses a second rider with the same UserID. Otherwise it assigns a fresh ID and color,
    /// initializes the rider and, for AR routes, adds an avatar.
    /// </summary>
    public bool AddNetRider(RouteNetRider rider) {
        if (GetNetRiderByUserID(rider.UserID) != null)
            return false;
        rider.ID = GenerateRiderId();
        rider.Color = GetNextRiderColor();
        netRiders.Add(rider.ID, rider);
        rider.Initialize(Training, route);

        if (IsAR) {
            GameObject riderGameObject = Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            var controller = riderGameObject.GetComponent<RouteRiderController>();
            controller.Rider = rider;
            controller.Lane = 0;
            controller.LaneWidth = DefaultLaneWidth;
            netRiderControllers.Add(rider.ID, controller);
        }
        return true;
    }

    /// <summary>
    /// Disposes the rider and destroys its avatar. Either part is skipped when missing.
    /// </summary>
    public void RemoveNetRider(int ID) {
        var rider = GetNetRider(ID);
        if (rider != null) {
            rider.Dispose();
            netRiders.Remove(ID);
        }
        if (netRiderControllers.TryGetValue(ID, out var controller)) {
            Destroy(controller.gameObject);
            netRiderControllers.Remove(ID);
        }
    }

    public void RemoveNetRiderByUserID(int userID) {
        RouteNetRider rider = GetNetRiderByUserID(userID);
        if (rider != null)
            RemoveNetRider(rider.ID);
    }

    public virtual void RemoveNetRiders() {
        // we change the collection in cycle, so we must use separate list of keys
        List<int> keys = new List<int>(netRiders.Keys);
        foreach (int key in keys) {
            RemoveNetRider(key);
        }
    }

    public RouteNetRider GetNetRider(int ID) {
        netRiders.TryGetValue(ID, out RouteNetRider rider);
        return rider;
    }

    /// <summary>
    /// Linear search; returns null when no net rider has that user ID.
    /// </summary>
    public RouteNetRider GetNetRiderByUserID(int userID) {
        foreach (var rider in netRiders.Values) {
            if (rider.UserID == userID)
                return rider;
        }
        return null;
    }

    public Dictionary<int, RouteNetRider> NetRiders { get { return netRiders; } }

    /// <summary>
    /// Unlike AddNetRider, it has no duplicate check, so every call adds a new rider.
    /// </summary>
    public bool AddVirtualRider(VirtualRider rider) {
        rider.ID = GenerateRiderId();
        rider.Color = GetNextRiderColor();
        virtualRiders.Add(rider.ID, rider);
        rider.Initialize(Training, route);
        if (IsAR) {
            GameObject riderGameObject = Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            var controller = riderGameObject.GetComponent<RouteRiderController>();
            controller.Rider = rider;
            controller.Lane = 0;
            controller.LaneWidth = DefaultLaneWidth;
            virtualRiderControllers.Add(rider.ID, controller);
        }
        return true;
    }

    public void RemoveVirtualRider(int ID) {
        var rider = GetVirtualRider(ID);
        if (rider != null) {
            rider.Dispose();
            virtualRiders.Remove(ID);
        }
        if (virtualRiderControllers.TryGetValue(ID, out var controller)) {
            Destroy(controller.gameObject);
            virtualRiderControllers.Remove(ID);
        }
    }

    public virtual void RemoveVirtualRiders() {
        // we change the collection in cycle, so we must use separate list of keys
        List<int> keys = new List<int>(virtualRiders.Keys);
        foreach (int key in keys) {
            RemoveVirtualRider(key);
        }
    }

    public VirtualRider GetVirtualRider(int ID) {
        virtualRiders.TryGetValue(ID, out VirtualRider rider);
        return rider;
    }

    public Dictionary<int, VirtualRider> VirtualRiders { get { return virtualRiders; } }

    /// <summary>
    /// IDs of real, net, virtual and ghost riders, in that order.
    /// </summary>
    public override List<int> GetAllRidersIds() {
        List<int> ids = new List<int>();
        ids.AddRange(RealRiders.Keys);
        ids.AddRange(NetRiders.Keys);
        ids.AddRange(VirtualRiders.Keys);
        ids.AddRange(GhostRiders.Keys);
        return ids;
    }

    /// <summary>
    /// Ghosts are left out by default here but included by default in GetAllRiders.
    /// </summary>
    public List<IRouteRider> GetAllRouteRiders(bool addGhosts = false) {
        List<IRouteRider> riders = new List<IRouteRider>();
        riders.AddRange(RealRiders.Values);
        riders.AddRange(NetRiders.Values);
        riders.AddRange(VirtualRiders.Values);
        if (addGhosts)
            riders.AddRange(GhostRiders.Values);
        return riders;
    }

    /// <summary>
    /// Dictionary.Add throws if two collections hold the same ID. GetNextRiderColor relies on the
    /// default, so ghosts count toward color use.
    /// </summary>
    public Dictionary<int, IRouteRider> GetAllRiders(bool addGhosts = true) {
        Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        foreach (IRouteRider rider in realRiders.Values)
            riders.Add(rider.ID, rider);
        foreach (IRouteRider rider in netRiders.Values)
            riders.Add(rider.ID, rider);
        foreach (IRouteRider rider in virtualRiders.Values)
            riders.Add(rider.ID, rider);
        if (addGhosts)
        foreach (IRouteRider rider in ghostRiders.Values)
            riders.Add(rider.ID, rider);
        return riders;
    }

    /// <summary>
    /// Avatar controllers of every kind, keyed by rider ID. It is empty for non-AR routes, since
    /// controllers are created only for AR.
    /// </summary>
    private Dictionary<int, RouteRiderController> GetAllRiderControllers() {
        Dictionary<int, RouteRiderController> controllers = new Dictionary<int, RouteRiderController>();
        foreach (var c in realRiderControllers.Values) {
            controllers.Add(c.Rider.ID, c);
        }
        foreach (var c in netRiderControllers.Values) {
            controllers.Add(c.Rider.ID, c);
        }
        foreach (var c in virtualRiderControllers.Values) {
            controllers.Add(c.Rider.ID, c);
        }
        foreach (var c in ghostRiderControllers.Values) {
            controllers.Add(c.Rider.ID, c);
        }
        return controllers;
    }

    /// <summary>
    /// The ghost copies the main rider's weight and bike weight, so MainRider must be set.
    /// </summary>
    private GhostRider AddGhostRider() {
        GhostRider rider = new GhostRider {
            ID = GenerateRiderId(),
            Name = "Ghost",
            Weight = MainRider.Weight,
            BikeWeight = MainRider.BikeWeight
        };
        ghostRiders.Add(rider.ID, rider);
        rider.Initialize(Training, route);
        if (IsAR) {
            GameObject riderGameObject = Instantiate(ghostPrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            var controller = riderGameObject.GetComponent<RouteRiderController>();
            controller.Rider = rider;
            controller.Lane = 0;
            controller.LaneWidth = DefaultLaneWidth;
            ghostRiderControllers.Add(rider.ID, controller);
        }
        return rider;
    }

    private void RemoveGhostRider(int ID) {
        GhostRider rider = GetGhostRider(ID);
        if (rider != null) {
            rider.Dispose();
            ghostRiders.Remove(ID);
        }

        if (ghostRiderControllers.TryGetValue(ID, out var controller)) {
            Destroy(controller.gameObject);
            ghostRiderControllers.Remove(ID);
        }
    }

    private GhostRider GetGhostRider(int ID) {
        ghostRiders.TryGetValue(ID, out GhostRider rider);
        return rider;
    }

    public Dictionary<int, GhostRider> GhostRiders { get { return ghostRiders; } }

    private void RemoveGhostRiders() {
        // we change the collection in cycle, so we must use separate list of keys
        List<int> keys = new List<int>(ghostRiders.Keys);
        foreach (int key in keys) {
            RemoveGhostRider(key);
        }
    }

    /// <summary>
    /// Keeps two ghosts around the main rider, with power tuned from the rider's own last 20
    /// seconds. They are removed when disabled, without a main rider, or within 100 m of the route
    /// end. They are created once the rider has passed 100 m.
    /// </summary>
    private void UpdateGhostRiders() {
        if (!showGhostRiders) {
            RemoveGhostRiders();
            return;
        }
        if (MainRider == null) {
            RemoveGhostRiders();
            return;
        }
        // Ghosts are dropped within 100 m of the route end and only appear after the first 100 m.
        if (MainRider.RouteDistance + 100f > route.Length) {
            RemoveGhostRiders();
            return;
        }
        if (MainRider.RouteDistance < 100f) {
            return;
        }
        
        LinearSpline powerSamples = MainRider.GetSamples(SampleType.Power);
        if (powerSamples == null)
            return;

        // First setup puts one ghost 75 m ahead and one 25 m behind, both at the rider's average
        // power over the last 20 s of training time.
        if (ghostRiders.Count == 0) {
            GhostRider rider1 = AddGhostRider();
            GhostRider rider2 = AddGhostRider();
            rider1.RouteDistance = MainRider.Distance + 75f;
            rider2.RouteDistance = MainRider.Distance - 25f;
            double t = Training.TotalTime;
            float power = (float)powerSamples.Average(t - 20, t);
            rider1.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
            rider2.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
            targetGhostPower1 = power;
            targetGhostPower2 = power;
        } else {
            // Sorted farthest first, so rider1 leads and rider2 trails.
            List<GhostRider> ghosts = new List<GhostRider>(GhostRiders.Values);
            ghosts.Sort((g1, g2) => { return g2.RouteDistance.CompareTo(g1.RouteDistance); });
            GhostRider rider1 = ghosts[0];
            GhostRider rider2 = ghosts[1];
            int sign = 0;
            // Passing the leader moves the trailing ghost 100 m ahead of it and swaps the names,
            // so rider1 leads again. Falling behind the trailer moves the leader 100 m behind it.
            // sign records which of these happened.
            if (MainRider.RouteDistance > rider1.RouteDistance) {
                sign = 1;
                rider2.RouteDistance = rider1.RouteDistance + 100f;
                GhostRider tmp = rider1;
                rider1 = rider2;
                rider2 = tmp;
            }
            else if (MainRider.RouteDistance < rider2.RouteDistance) {
                sign = -1;
                rider1.RouteDistance = rider2.RouteDistance - 100f;
                GhostRider tmp = rider1;
                rider1 = rider2;
                rider2 = tmp;
            }

            // At most every 5 s after a pass, the moved ghost's target is set halfway between
            // rider1's current power and the 20 s average, then raised 5 W when passed forward or
            // lowered 5 W when dropped back, floored at 0. Example: 200 and 220 with sign 1 gives
            // 215.
            double diff = DateTime.UtcNow.Subtract(lastTargetGhostPowerUpdate).TotalSeconds;
            if (sign != 0 && diff > 5) {
                bool exists;
                float oldPower = (float)rider1.GetCurrentValue(SampleType.Power, out exists);
                if (!exists) oldPower = 0;
                double t = Training.TotalTime;
                float power = (float)powerSamples.Average(t - 20, t);
                float changePower = Mathf.Lerp(oldPower, power, 0.5f) + 5 * sign;
                changePower = Mathf.Max(0, changePower);
                if (sign > 0) {
                    targetGhostPower1 = changePower;
                    targetGhostPower2 = oldPower;
                }
                else {
                    targetGhostPower1 = oldPower;
                    targetGhostPower2 = changePower;
                }
                lastTargetGhostPowerUpdate = DateTime.UtcNow;
            }

            // Once a second both ghosts get the same power, computed by VTMath.Lerp from the two
            // ghosts' distances and targets at the main rider's distance.
            diff = DateTime.UtcNow.Subtract(lastGhostPowerUpdate).TotalSeconds;
            if (diff > 1) {
                float power = VTMath.Lerp(rider2.RouteDistance, targetGhostPower2, rider1.RouteDistance, targetGhostPower1, MainRider.RouteDistance);
                rider1.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
                rider2.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
                lastGhostPowerUpdate = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Marks the activity as an online race or a plain route ride. race is true only in race mode
    /// when this rider has reached the finish.
    /// </summary>
    protected override Activity CreateActivity(int riderId) {
        var rider = GetRealRider(riderId);
        var activity = base.CreateActivity(riderId);
        if (OnlineRace) {
            activity.trainingType = TrainingType.OnlineRace;
            activity.onlineRaceId = routeData.onlineRaceId;
        }
        else {
            activity.trainingType = TrainingType.Route;
            activity.onlineRaceId = 0;
        }
        activity.name = Route.title;
        activity.routeId = Route.ID;
        activity.race = RaceMode && rider.IsAtFinish;
        activity.climb = rider.Climb;
        return activity;
    }

    /// <summary>
    /// Outside race mode only climbs are scaled by RealityLevel percent, and each rider's
    /// RealityLevel is updated: slope 8 at level 50 becomes 4, while -5 stays -5. In race mode the
    /// full slope is sent.
    /// </summary>
    private void SendSlope() {
        foreach (var rider in realRiders.Values) {
            float slope = route.GetSlope(rider.RouteDistance);
            if (!RaceMode) {
                if (slope > 0)
                    slope *= RealityLevel * 0.01f;
                rider.RealityLevel = RealityLevel;
            }
            var data = new SetSlopeData { ID = rider.UserID, slope = slope };
            messagingController.Send("set_slope", JsonUtility.ToJson(data));
        }
    }

    /// <summary>
    /// Sends the same power to every real rider's trainer, addressed by UserID.
    /// </summary>
    private void SendPower(float power) {
        foreach (var rider in realRiders.Values) {
            var data = new SetPowerData { ID = rider.UserID, power = power };
            messagingController.Send("set_power", JsonUtility.ToJson(data));
        }
    }

    /// <summary>
    /// Counts riders per palette color, ghosts included, and returns the first least used color.
    /// Example: counts 1, 1, 0, 2 give the third color. Colors outside the palette are not counted.
    /// </summary>
    private Color GetNextRiderColor() {
        int[] ridersPerColor = new int[VTColor.RiderColors.Length];
        Array.Clear(ridersPerColor, 0, ridersPerColor.Length);
        foreach (var rider in GetAllRiders().Values) {
            int idx = Array.IndexOf(VTColor.RiderColors, rider.Color);
            if (idx != -1) ridersPerColor[idx] += 1;
        }
        int min = ridersPerColor.Min();
        int next = Array.IndexOf(ridersPerColor, min);
        return VTColor.RiderColors[next];
    }

    /// <summary>
    /// Any other setting falls back to the Me distance of 0.
    /// </summary>
    private float GetCameraFollowDistance(CameraDistance cameraDistance) {
        switch (cameraDistance) {
            case CameraDistance.Far: return CameraFollowDistanceFar;
            case CameraDistance.Me: return CameraFollowDistanceMe;
            case CameraDistance.Near: return CameraFollowDistanceNear;
        }
        return CameraFollowDistanceMe;
    }


}
