// Stand-in for the Unity engine (UnityEngine.SceneManagement): loading a scene adds the objects that a loaded
// AssetBundle lists for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, List<GameObject>> loaded = new Dictionary<string, List<GameObject>>();

        /// <summary>
        /// Adds the objects of the loaded bundles' scene of that name, with their components and field values.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var objects = loaded[sceneName] = new List<GameObject>();
            foreach (var bundle in AssetBundle.loaded.Where(b => b.content.GetProperty("scene").GetString() == sceneName))
                foreach (var o in bundle.content.GetProperty("objects").EnumerateArray())
                    objects.Add(Create(o));
            return new AsyncOperation { doneFrame = Player.frame + 1 };
        }

        public static Scene GetSceneByName(string name) => new Scene { isLoaded = loaded.ContainsKey(name) };

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (loaded.Remove(sceneName, out var objects))
                objects.ForEach(Object.Destroy);
            return new AsyncOperation { doneFrame = Player.frame + 1 };
        }

        /// <summary>
        /// The fields are set before the object wakes, as the scene's values are.
        /// </summary>
        private static GameObject Create(JsonElement o)
        {
            var go = new GameObject(o.GetProperty("name").GetString());
            go.SetActive(false);
            foreach (var c in o.GetProperty("components").EnumerateObject())
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(c.Name)).First(t => t != null);
                var component = go.AddComponent(type);
                foreach (var f in c.Value.EnumerateObject())
                {
                    var field = type.GetField(f.Name);
                    field.SetValue(component, f.Value.Deserialize(field.FieldType, JsonUtility.options));
                }
            }
            go.SetActive(true);
            return go;
        }
    }
}
