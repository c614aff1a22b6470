// Stand-in for the Unity engine (UnityEngine.Video): a VideoPlayer that keeps time and raises its events; nothing is decoded.
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event FrameReadyEventHandler frameReady;
        public event ErrorEventHandler errorReceived;

        public string url;
        public float playbackSpeed = 1;
        public bool sendFrameReadyEvents;
        public float frameRate = 30;
        /// <summary>
        /// Size of the decoded frame; nothing is decoded, so it stays as set (0 by default).
        /// </summary>
        public uint width, height;

        private double playTime;
        private int prepareFrame = -1, seekFrame = -1;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Setting it raises seekCompleted on a later frame.
        /// </summary>
        public double time
        {
            get => playTime;
            set
            {
                playTime = value;
                seekFrame = Player.frame;
            }
        }

        /// <summary>
        /// Raises prepareCompleted on a later frame when url (a path or a file:// URL) names an existing file, else errorReceived.
        /// </summary>
        public void Prepare() => prepareFrame = Player.frame;

        public void Play() => isPlaying = true;

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            playTime = 0;
        }

        private void Update()
        {
            if (prepareFrame >= 0 && Player.frame > prepareFrame)
            {
                prepareFrame = -1;
                if (File.Exists(url.StartsWith("file://") ? new System.Uri(url).LocalPath : url))
                    prepareCompleted?.Invoke(this);
                else
                    errorReceived?.Invoke(this, "Cannot read the video file " + url);
            }
            if (seekFrame >= 0 && Player.frame > seekFrame)
            {
                seekFrame = -1;
                seekCompleted?.Invoke(this);
            }
            if (!isPlaying)
                return;
            playTime += playbackSpeed * Time.deltaTime;
            if (sendFrameReadyEvents)
                frameReady?.Invoke(this, (long)(playTime * frameRate));
        }
    }
}
