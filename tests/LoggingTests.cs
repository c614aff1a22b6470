/*
 * Tests check that adding a LoggerConfigurator component sets up the global NLog configuration.
 * With StreamingAssets/Nlog.xml present, the configuration comes from that file; without it, the
 * current configuration keeps Warn and drops Debug. A further test checks that
 * CommandLineArgsParser picks the log file path. Every test works on the one global configuration,
 * which Dispose clears after each test.
 */
using System;
using System.IO;
using AiUnity.NLog.Core;
using Assets.Scripts.Utils;
using NLog.Targets;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NLog's configuration is global: tests that set it belong to the "NLog" collection, which runs
    /// one test at a time, and each test here leaves no configuration behind.
    /// </summary>
    [Collection("NLog")]
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The second test renames this file and then restores it, so both tests depend on it
        /// sitting at this path.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(Application.dataPath, "StreamingAssets", "Nlog.xml");

        public void Dispose()
        {
            // Clearing the global configuration keeps one test's targets and rules from reaching
            // the next.
            NLog.LogManager.Configuration = null;
        }

        [Fact]
        public void ConfiguratorLoadsNlogXmlAndItsFileTargetGetsTheLog()
        {
            string logPath = Path.Combine(AppContext.BaseDirectory, "Logs", "game.log");
            // Removing an old log means the Contains check below can only match text written
            // during this run.
            if (File.Exists(logPath)) { File.Delete(logPath); }

            // Adding the component is what loads the configuration, and the test expects Nlog.xml
            // to bring a file target named "File".
            new GameObject("logging").AddComponent<LoggerConfigurator>();

            Assert.NotNull(NLogManager.Instance.Configuration.FindTargetByName("File") as AiUnity.NLog.Core.Targets.FileTarget);
            NLog.LogManager.Configuration = null; // flushes and closes the file
            Assert.Contains("app logger initialization test", File.ReadAllText(logPath));
        }

        [Fact]
        public void WithoutNlogXmlTheCurrentRulesAreLimitedToInfoAndAbove()
        {
            MemoryTarget memory = new MemoryTarget("memory") { Layout = "${message}" };
            NLog.Config.LoggingConfiguration config = new NLog.Config.LoggingConfiguration();
            // The memory target takes every level, so any filtering seen later comes from the
            // rules the configurator applies.
            config.AddRuleForAllLevels(memory);
            NLog.LogManager.Configuration = config;
            // The file is renamed rather than deleted, and the finally block puts it back even if
            // AddComponent throws, so later tests still find it.
            File.Move(ConfigPath, ConfigPath + ".off");
            try
            {
                new GameObject("logging").AddComponent<LoggerConfigurator>();
            }
            finally
            {
                File.Move(ConfigPath + ".off", ConfigPath);
            }

            // Having no "File" target shows that Nlog.xml was not read.
            Assert.Null(NLogManager.Instance.Configuration.FindTargetByName("File"));
            NLog.Logger logger = NLog.LogManager.GetLogger("test");
            logger.Debug("debug");
            logger.Warn("warn");
            // Debug is dropped while Warn is kept.
            Assert.Equal(new[] { "warn" }, memory.Logs);
        }

        [Theory]
        [InlineData(new[] { "game", "-logFile", "/tmp/game.log" }, "/tmp/game.log")]
        [InlineData(new[] { "game", "-LOGFILE", "game.log" }, "game.log")]
        [InlineData(new[] { "game", "-batchmode" }, null)]
        public void LogFilePathIsTheValueAfterLogFile(string[] args, string expected)
        {
            // The flag is matched without regard to case, as the "-LOGFILE" row shows, and when
            // the flag is absent the path is null.
            Assert.Equal(expected, new CommandLineArgsParser(args).LogFilePath);
        }
    }
}
