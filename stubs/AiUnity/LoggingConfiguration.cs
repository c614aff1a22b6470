// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core.Targets;

namespace AiUnity.NLog.Core.Config
{
    /// <summary>
    /// The targets and rules of the logging (an NLog configuration).
    /// </summary>
    public class LoggingConfiguration
    {
        internal readonly global::NLog.Config.LoggingConfiguration NLogConfig;

        /// <summary>
        /// An empty configuration: no targets, no rules.
        /// </summary>
        public LoggingConfiguration() : this(new global::NLog.Config.LoggingConfiguration())
        {
        }

        internal LoggingConfiguration(global::NLog.Config.LoggingConfiguration config)
        {
            NLogConfig = config;
        }

        public IList<LoggingRule> LoggingRules
        {
            get { return NLogConfig.LoggingRules.Select(rule => new LoggingRule(rule)).ToList(); }
        }

        /// <summary>
        /// The target of that name, a FileTarget when it writes to a file; null when there is none.
        /// </summary>
        public Target FindTargetByName(string name)
        {
            global::NLog.Targets.Target target = NLogConfig.FindTargetByName(name);
            if (target == null) { return null; }
            global::NLog.Targets.FileTarget fileTarget = target as global::NLog.Targets.FileTarget;
            return fileTarget != null ? new FileTarget(fileTarget) : new Target();
        }
    }
}
