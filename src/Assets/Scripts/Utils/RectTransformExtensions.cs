/*
 * Extension methods that return a RectTransform's current width and height, both read from its
 * rect.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rt)
        {
            return rt.rect.width;
        }

        public static float GetHeight(this RectTransform rt)
        {
            return rt.rect.height;
        }
    }
}
