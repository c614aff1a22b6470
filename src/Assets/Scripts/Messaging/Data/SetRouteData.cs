using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The route the host sends with <c>set_route</c>: the height profile, the video and how the ride runs.
    /// </summary>
    [Serializable]
    public class SetRouteData
    {
        public int routeId;
        public string title;
        public RoutePoint[] points;
        public string videoUrl;
        public VideoPoint[] videoPoints;
        public float videoFps;
        public bool useOpticalFlow;
        public string routeAssetFilePath;
        public bool race;
        public int onlineRaceId;
        /// <summary>UTC start of the online race, <c>yyyy-MM-dd HH:mm:ss</c>.</summary>
        public string onlineRaceStart;
    }
}
