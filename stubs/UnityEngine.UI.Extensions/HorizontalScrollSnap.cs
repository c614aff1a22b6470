// Replacement of HorizontalScrollSnap of the open-source Unity UI Extensions library, written from its callers: a pager.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// A pager whose pages live under its first child. A page change raises the start, changed and end events.
    /// Its callers keep ChildObjects, the pages, in step themselves; removing takes the pages out of it by index.
    /// </summary>
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public GameObject[] ChildObjects = new GameObject[0];
        public UnityEvent OnSelectionChangeStartEvent = new UnityEvent();
        public UnityEvent OnSelectionPageChangedEvent = new UnityEvent();
        public UnityEvent OnSelectionChangeEndEvent = new UnityEvent();

        public int CurrentPage { get; private set; }

        private Transform Container => transform.GetChild(0);

        private void Awake()
        {
            if (transform.childCount == 0)
                new GameObject("Content").transform.SetParent(transform);
        }

        public void AddChild(GameObject go) => go.transform.SetParent(Container);

        public void RemoveChild(int index, out GameObject childRemoved)
        {
            childRemoved = ChildObjects[index];
            childRemoved.transform.SetParent(null);
        }

        public void RemoveAllChildren(out GameObject[] childrenRemoved)
        {
            childrenRemoved = ChildObjects.ToArray();
            foreach (var go in childrenRemoved)
                go.transform.SetParent(null);
            CurrentPage = 0;
        }

        public void GoToScreen(int screenIndex)
        {
            OnSelectionChangeStartEvent.Invoke();
            CurrentPage = screenIndex;
            OnSelectionPageChangedEvent.Invoke();
            OnSelectionChangeEndEvent.Invoke();
        }

        public void NextScreen() => GoToScreen(CurrentPage + 1);
    }
}
