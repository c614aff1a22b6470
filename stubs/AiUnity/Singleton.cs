// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

namespace AiUnity.Common.Patterns
{
    /// <summary>
    /// One shared instance of T, made on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }
    }
}
