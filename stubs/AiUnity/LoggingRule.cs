// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using AiUnity.Common.Log;

namespace AiUnity.NLog.Core.Config
{
    /// <summary>
    /// Which levels of which loggers go to which targets (an NLog rule).
    /// </summary>
    public class LoggingRule
    {
        private readonly global::NLog.Config.LoggingRule rule;

        internal LoggingRule(global::NLog.Config.LoggingRule rule)
        {
            this.rule = rule;
        }

        /// <summary>
        /// Sets the levels the rule lets through, in place of its current ones.
        /// </summary>
        public LogLevels logLevels
        {
            set
            {
                rule.DisableLoggingForLevels(global::NLog.LogLevel.Trace, global::NLog.LogLevel.Fatal);
                for (int ordinal = 0; ordinal <= global::NLog.LogLevel.Fatal.Ordinal; ++ordinal)
                {
                    if ((value & (LogLevels)(1 << ordinal)) != 0)
                    {
                        rule.EnableLoggingForLevel(global::NLog.LogLevel.FromOrdinal(ordinal));
                    }
                }
                global::NLog.LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
