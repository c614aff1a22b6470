// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Targets
{
    /// <summary>
    /// A target that writes log messages to a file.
    /// </summary>
    public class FileTarget : Target
    {
        private readonly global::NLog.Targets.FileTarget target;

        internal FileTarget(global::NLog.Targets.FileTarget target)
        {
            this.target = target;
        }

        /// <summary>
        /// Sets the path of the file written to.
        /// </summary>
        public Layout FileName
        {
            set { target.FileName = value.NLogLayout; }
        }
    }
}
