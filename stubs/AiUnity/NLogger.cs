// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using System;

namespace AiUnity.NLog.Core
{
    /// <summary>
    /// Writes messages (format string and arguments) through an NLog logger.
    /// </summary>
    public class NLogger
    {
        private readonly global::NLog.Logger logger;

        internal NLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public void Debug(string message, params object[] args)
        {
            logger.Debug(message, args);
        }

        public void Info(string message, params object[] args)
        {
            logger.Info(message, args);
        }

        public void Error(string message, params object[] args)
        {
            logger.Error(message, args);
        }

        public void Error(Exception exception, string message)
        {
            logger.Error(exception, message);
        }
    }
}
