// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using AiUnity.Common.Patterns;
using AiUnity.NLog.Core.Config;

namespace AiUnity.NLog.Core
{
    /// <summary>
    /// Gives out loggers and holds the active configuration (NLog's LogManager).
    /// </summary>
    public class NLogManager : Singleton<NLogManager>
    {
        /// <summary>
        /// The active configuration; an empty one (no targets, nothing written) when none is loaded.
        /// </summary>
        public LoggingConfiguration Configuration
        {
            get
            {
                if (global::NLog.LogManager.Configuration == null)
                {
                    global::NLog.LogManager.Configuration = new global::NLog.Config.LoggingConfiguration();
                }
                return new LoggingConfiguration(global::NLog.LogManager.Configuration);
            }
            set { global::NLog.LogManager.Configuration = value.NLogConfig; }
        }

        /// <summary>
        /// A logger named after the type of the given context.
        /// </summary>
        public NLogger GetLogger(object context)
        {
            return new NLogger(global::NLog.LogManager.GetLogger(context.GetType().FullName));
        }

        public void ReconfigExistingLoggers()
        {
            global::NLog.LogManager.ReconfigExistingLoggers();
        }
    }
}
