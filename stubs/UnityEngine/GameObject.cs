// Stand-in for the Unity engine (UnityEngine): GameObject, a node of the scene holding components.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A scene object; its transform is always a RectTransform.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Player.objects.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Player.Wake(this);
        }

        /// <summary>
        /// Awake runs at once when the object is active in the hierarchy, else when it first becomes active.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Player.Wake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>
        /// This object and its descendants, depth first; only the active ones unless inactive ones are asked for.
        /// </summary>
        internal IEnumerable<GameObject> Tree(bool inactive) => inactive || activeInHierarchy
            ? transform.children.SelectMany(t => t.gameObject.Tree(inactive)).Prepend(this)
            : Enumerable.Empty<GameObject>();
    }
}
