using System;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The game's options on the command line.
    /// </summary>
    public class CommandLineArgsParser
    {
        private const string LogFileOption = "-logFile";
        private const string NtpServerOption = "-ntpServer";
        private const string AvatarBaseUrlOption = "-avatarBaseUrl";

        /// <summary>
        /// The path after -logFile (Unity's option for the log path), null when absent.
        /// </summary>
        public string LogFilePath { get; private set; }

        /// <summary>
        /// The NTP server after -ntpServer, null when absent.
        /// </summary>
        public string NtpServer { get; private set; }

        /// <summary>
        /// The address the avatars lie under, after -avatarBaseUrl; null when absent.
        /// </summary>
        public string AvatarBaseUrl { get; private set; }

        public CommandLineArgsParser() : this(Environment.GetCommandLineArgs())
        {
        }

        public CommandLineArgsParser(string[] args)
        {
            LogFilePath = GetValue(args, LogFileOption);
            NtpServer = GetValue(args, NtpServerOption);
            AvatarBaseUrl = GetValue(args, AvatarBaseUrlOption);
        }

        private static string GetValue(string[] args, string option)
        {
            int index = Array.FindIndex(args, arg => string.Equals(arg, option, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
