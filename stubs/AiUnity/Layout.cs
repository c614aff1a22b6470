// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

namespace AiUnity.NLog.Core.Layouts
{
    /// <summary>
    /// A text with NLog layout renderers such as ${basedir}; a string converts to it.
    /// </summary>
    public class Layout
    {
        internal readonly global::NLog.Layouts.Layout NLogLayout;

        private Layout(string text)
        {
            NLogLayout = text;
        }

        public static implicit operator Layout(string text)
        {
            return new Layout(text);
        }
    }
}
