using System;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The game's options on the command line.
    /// </summary>
    public class CommandLineArgsParser
    {
        private const string LogFileOption = "-logFile";

        /// <summary>
        /// The path after -logFile (Unity's option for the log path), null when absent.
        /// </summary>
        public string LogFilePath { get; private set; }

        public CommandLineArgsParser() : this(Environment.GetCommandLineArgs())
        {
        }

        public CommandLineArgsParser(string[] args)
        {
            int index = Array.FindIndex(args, arg => string.Equals(arg, LogFileOption, StringComparison.OrdinalIgnoreCase));
            if (index >= 0 && index + 1 < args.Length)
            {
                LogFilePath = args[index + 1];
            }
        }
    }
}
