// Stand-in for the Unity player (the host's part): runs the frames, takes key presses and prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stand-in engine: objects and their components run in creation order.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<KeyCode> down = new List<KeyCode>();
        private static readonly List<KeyCode> pressed = new List<KeyCode>();
        private static readonly List<string> clicked = new List<string>();
        private static readonly object frameLock = new object();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int frame;
        internal static volatile bool quit;
        private static bool paused;

        /// <summary>
        /// One frame: Start, the clicks, Update, coroutines, LateUpdate, OnGUI, then the destroys. None runs in
        /// the background (paused).
        /// </summary>
        public static void Step(float deltaTime)
        {
            lock (frameLock)
                if (!paused)
                    Frame(deltaTime);
        }

        private static void Frame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            down.Clear();
            string[] clicks;
            lock (pressed)
            {
                down.AddRange(pressed.Distinct());
                pressed.Clear();
                clicks = clicked.ToArray();
                clicked.Clear();
            }
            foreach (var b in Live())
                if (b.awoken && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (var b in Live().OfType<Button>().Where(b => clicks.Contains(b.name)).ToArray())
                b.onClick.Invoke();
            Pass("Update");
            foreach (var c in coroutines.ToArray())
                c.Step();
            coroutines.RemoveAll(c => c.done);
            Pass("LateUpdate");
            foreach (var key in down.DefaultIfEmpty(KeyCode.None))
            {
                Event.current = key == KeyCode.None ? null : new Event { type = EventType.KeyDown, keyCode = key };
                Pass("OnGUI");
            }
            Event.current = null;
            while (doomed.Count > 0)
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                Kill(o);
            }
        }

        /// <summary>
        /// Runs frames in real time (about 60 a second) until Application.Quit().
        /// </summary>
        public static void Run()
        {
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (!quit)
            {
                var now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                Thread.Sleep(16);
            }
        }

        /// <summary>
        /// The key is down in the next frame. Thread-safe.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            lock (pressed)
                pressed.Add(key);
        }

        /// <summary>
        /// The enabled Button of each active object of that name is clicked in the next frame. Thread-safe.
        /// </summary>
        public static void Click(string objectName)
        {
            lock (pressed)
                clicked.Add(objectName);
        }

        /// <summary>
        /// Prints each active object's name, indented by depth, with the text of its enabled Text components.
        /// </summary>
        public static void PrintScreen(TextWriter writer)
        {
            foreach (var g in objects.Where(g => g.transform.parent is null).ToArray())
                Print(writer, g, 0);
        }

        /// <summary>
        /// Puts the game into the background (no frame runs there) or brings it back. Thread-safe.
        /// </summary>
        public static void Pause(bool paused)
        {
            lock (frameLock)
            {
                Player.paused = paused;
                foreach (var b in Live())
                    Send(b, "OnApplicationPause", paused);
            }
        }

        /// <summary>
        /// Destroys every object (as the engine does at quit) and clears the frame state and the screen's size.
        /// </summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (g.transform.parent is null)
                    Kill(g);
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            down.Clear();
            lock (pressed)
            {
                pressed.Clear();
                clicked.Clear();
            }
            SceneManager.loaded.Clear();
            AssetBundle.loaded.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
            Screen.dpi = 96;
            paused = false;
            Time.time = Time.deltaTime = 0;
            frame = 0;
            quit = false;
            Event.current = null;
        }

        /// <summary>
        /// Sends Awake to the components not yet awake of the object and its descendants, when active.
        /// </summary>
        internal static void Wake(GameObject g)
        {
            if (!g.activeInHierarchy)
                return;
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            foreach (var t in g.transform.children.ToArray())
                Wake(t.gameObject);
        }

        /// <summary>
        /// Calls the instance method of that name if the component has one; like Unity, an exception is logged.
        /// </summary>
        internal static void Send(Behaviour b, string name, params object[] args)
        {
            try
            {
                Method(b.GetType(), name)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                methods[(type, name)] = m;
            }
            return m;
        }

        /// <summary>
        /// The enabled components of active objects, checked as they come.
        /// </summary>
        private static IEnumerable<Behaviour> Live()
        {
            foreach (var g in objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.enabled && !b.destroyed && g.activeInHierarchy)
                        yield return b;
        }

        private static void Pass(string message)
        {
            foreach (var b in Live())
                if (b.started)
                    Send(b, message);
        }

        private static void Kill(Object o)
        {
            if (!o)
                return;
            if (o is GameObject g)
            {
                g.transform.p?.children.Remove(g.transform);
                g.transform.p = null;
                Die(g);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.awoken)
                    Send(b, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        private static void Die(GameObject g)
        {
            foreach (var t in g.transform.children.ToArray())
                Die(t.gameObject);
            foreach (var c in g.components.ToArray())
            {
                if (c is Behaviour b && b.awoken)
                    Send(b, "OnDestroy");
                c.destroyed = true;
            }
            objects.Remove(g);
            g.destroyed = true;
        }

        private static void Print(TextWriter writer, GameObject g, int depth)
        {
            if (!g.activeSelf)
                return;
            writer.WriteLine(new string(' ', depth * 2) + g.name
                + string.Concat(g.components.OfType<Text>().Where(t => t.enabled).Select(t => ": " + t.text)));
            foreach (var t in g.transform.children)
                Print(writer, t.gameObject, depth + 1);
        }
    }
}
