using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A point of the route's height profile (metres).
    /// </summary>
    [Serializable]
    public class RoutePoint
    {
        public float distance;
        public float altitude;
    }
}
