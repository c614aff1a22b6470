/*
 * Restricts every existing logging rule to Info and above, then swaps in StreamingAssets/Nlog.xml
 * when it exists and reconfigures existing loggers. If the active configuration has a file target
 * named "File", a log path from the command-line parser can redirect it. A test message is then
 * written, and if writing throws, a new empty LoggingConfiguration replaces the active one.
 */
using AiUnity.Common.InternalLog;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Layouts;
using System.IO;
using System.Linq;
using AiUnity.NLog.Core.Targets;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class LoggerConfigurator : MonoBehaviourWithLog
    {
        private void Awake()
        {
            LoggingConfiguration config = NLogManager.Instance.Configuration;
            var rules = config.LoggingRules;
            foreach (var rule in rules)
            {
                // Assignment replaces each rule's level set rather than adding to it.
                rule.logLevels = LogLevels.Info | LogLevels.Warn | LogLevels.Error | LogLevels.Fatal;
            }

            var configPath = Application.dataPath + "/StreamingAssets/Nlog.xml";
            if (File.Exists(configPath))
            {
                var xmlConfig = new XmlLoggingConfiguration(configPath);
                NLogManager.Instance.Configuration = xmlConfig;
                NLogManager.Instance.ReconfigExistingLoggers();
                // Re-read so FindTargetByName searches the XML-loaded configuration, not the old
                // one.
                config = NLogManager.Instance.Configuration;
            }

            var fileLogger = config.FindTargetByName("File") as FileTarget;
            // Without a "File" target, both the path override and the test write are skipped.
            if (fileLogger == null)
                return;
            var parser = new CommandLineArgsParser();
            if (!string.IsNullOrEmpty(parser.LogFilePath))
            {
                // Logged before FileName changes, so this line goes to the previous file.
                logger.Info("Logger custom config file path from app: {0}", parser.LogFilePath);
                fileLogger.FileName = parser.LogFilePath;
            }

            try
            {
                logger.Info("app logger initialization test");
            }
            catch
            {
                config = new LoggingConfiguration();
                NLogManager.Instance.Configuration = config;
                NLogManager.Instance.ReconfigExistingLoggers();
                config = NLogManager.Instance.Configuration;
            }
        }
    }
}
