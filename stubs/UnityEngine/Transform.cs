// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, kept flat (no parent transform math).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }

        /// <summary>
        /// Same value as position here, whatever the parent; in Unity localPosition is relative to
        /// the parent.
        /// </summary>
        public Vector3 localPosition { get => position; set => position = value; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent { get => p; set => SetParent(value); }

        public int childCount => children.Count;

        /// <summary>
        /// worldPositionStays is ignored; no position is recomputed.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            p?.children.Remove(this);
            p = parent;
            parent?.children.Add(this);
            Player.Wake(gameObject);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Matches only a direct child's exact name; Unity's Find also takes a path with "/".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public int GetSiblingIndex() => p?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (p is null)
                return;
            p.children.Remove(this);
            p.children.Insert(Math.Min(index, p.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta, anchoredPosition, anchorMin, anchorMax, pivot;

        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                sizeDelta.x = size;
            else
                sizeDelta.y = size;
        }
    }
}
