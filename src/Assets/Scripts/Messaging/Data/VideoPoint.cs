using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The route distance (metres) the video shows at a frame.
    /// </summary>
    [Serializable]
    public class VideoPoint
    {
        public int frame;
        public float distance;
    }
}
