// Stand-in for the Unity engine (UnityEngine): Application, SystemInfo, Screen, Time and the inspector attributes.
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
