// Stand-in for the Unity engine (UnityEngine.SceneManagement): a loaded scene adds no objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly HashSet<string> loaded = new HashSet<string>();

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            loaded.Add(sceneName);
            return new AsyncOperation { doneFrame = Player.frame + 1 };
        }

        public static Scene GetSceneByName(string name) => new Scene { isLoaded = loaded.Contains(name) };

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            loaded.Remove(sceneName);
            return new AsyncOperation { doneFrame = Player.frame + 1 };
        }
    }
}
