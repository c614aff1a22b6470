using System;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class UIUtils
    {
        private const float PhoneMaxShorterSide = 3.5f; //inch

        /// <summary>
        /// True when the screen's shorter side is under 3.5 inches; false when the dpi is unknown.
        /// </summary>
        public static bool IsPhone
        {
            get
            {
                if (Screen.dpi <= 0)
                    return false;
                return Mathf.Min(Screen.width, Screen.height) / Screen.dpi < PhoneMaxShorterSide;
            }
        }

        /// <summary>
        /// Saves a screenshot into the folder (created if missing), named with the date and time.
        /// </summary>
        public static void SaveScreenshot(string dir)
        {
            Directory.CreateDirectory(dir);
            ScreenCapture.CaptureScreenshot(Path.Combine(dir, "Screenshot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png"));
        }
    }
}
