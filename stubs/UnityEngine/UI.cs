// Stand-in for the Unity engine's UI (UnityEngine.UI, and Canvas, RectOffset): components holding what the code sets.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    [Serializable]
    public class RectOffset
    {
        public int top;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding = new RectOffset();
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize;
    }

    /// <summary>
    /// Player.Click invokes onClick, as a click on the button does.
    /// </summary>
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
