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
    }
}
