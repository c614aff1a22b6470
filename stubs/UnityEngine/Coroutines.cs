// Stand-in for the Unity engine (UnityEngine): coroutines and what they wait on (Coroutine, WaitForSeconds, AsyncOperation), AssetBundle and Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A started coroutine; yielding it waits until it ends. Nested IEnumerators run inline.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal string invoke;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        private float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>
        /// Once a frame; stops for a destroyed or inactive owner (InvokeRepeating only for a destroyed one).
        /// </summary>
        internal void Step()
        {
            if (done)
                return;
            if (!owner || invoke == null && !owner.gameObject.activeInHierarchy)
                done = true;
            else
                Run();
        }

        internal void Run()
        {
            if (wait is WaitForSeconds ? Time.time < until : wait is AsyncOperation a ? !a.isDone : wait is Coroutine c && !c.done)
                return;
            try
            {
                while (stack.Count > 0)
                {
                    var e = stack.Peek();
                    if (!e.MoveNext())
                        stack.Pop();
                    else if (e.Current is IEnumerator nested)
                        stack.Push(nested);
                    else
                    {
                        wait = e.Current;
                        if (wait is WaitForSeconds w)
                            until = Time.time + w.seconds;
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                Console.Error.WriteLine(x);
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        internal int doneFrame;

        public bool isDone => Player.frame >= doneFrame;
    }

    /// <summary>
    /// A bundle holding one scene; it is read from a plain JSON file that lists the scene's objects, each with its
    /// components and their public field values:
    /// {"scene": "route_scene", "objects": [{"name": "Route", "components": {"Route": {"cameraPositions": [...]}}}]}.
    /// </summary>
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        internal JsonElement content;

        /// <summary>
        /// Null for a missing file.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            var bundle = new AssetBundle { content = JsonDocument.Parse(File.ReadAllText(path)).RootElement };
            loaded.Add(bundle);
            return bundle;
        }

        /// <summary>
        /// Its scene can't be loaded any more; unloading the scene destroys the scene's objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(this);
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
