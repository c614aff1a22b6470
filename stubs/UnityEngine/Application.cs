// Stand-in for the Unity engine (UnityEngine): Application, SystemInfo, Screen, ScreenCapture, Time and the inspector attributes.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;

        /// <summary>
        /// The Assets folder beside the running program.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// Makes Player.Run return.
        /// </summary>
        public static void Quit() => Player.quit = true;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Nothing is drawn: writes a blank 1x1 PNG.
        /// </summary>
        public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename,
            Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
