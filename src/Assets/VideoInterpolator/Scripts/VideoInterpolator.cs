using UnityEngine;
using UnityEngine.Video;

namespace Assets.VideoInterpolator.Scripts
{
    /// <summary>
    /// Shows the video player's frames, smoothed between frames by optical flow when Interpolate is set.
    /// The drawing (the optical-flow shader) is the renderer's; this holds its state.
    /// </summary>
    public class VideoInterpolator : MonoBehaviour
    {
        public VideoPlayer videoPlayer;
        /// <summary>Resolution of the optical-flow data in the video.</summary>
        public Vector2Int videoResolution;
        /// <summary>Scale of the optical-flow displacement.</summary>
        public float displacement;

        public bool Interpolate { get; set; }

        /// <summary>The video player's first frame is ready (since this was enabled).</summary>
        public bool Initialized { get; private set; }

        /// <summary>Size of the decoded frame.</summary>
        public Vector2Int TextureResolution { get; private set; }

        private void Start() {
            videoPlayer.frameReady += VideoPlayer_frameReady;
        }

        private void OnDisable() {
            Initialized = false;
        }

        private void OnDestroy() {
            videoPlayer.frameReady -= VideoPlayer_frameReady;
        }

        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx) {
            if (!enabled || Initialized)
                return;
            TextureResolution = new Vector2Int((int)source.width, (int)source.height);
            Initialized = true;
        }
    }
}
