using System;

namespace MPCommon
{
    public static class UtcTimeSource
    {
        /// <summary>
        /// The name or address of the NTP server StartSynchronize asks.
        /// </summary>
        public static string NtpServer { get; set; } = "time.google.com";

        private static NtpSynchronizer ntpSynchronizer;

        public static event EventHandler<bool> SynchronizeFinished;

        /// <summary>
        /// Offset stays zero until a synchronization succeeds, so Now equals the local UTC clock
        /// until then.
        /// </summary>
        public static DateTime Now => DateTime.UtcNow + Offset;

        public static TimeSpan Offset { get; private set; } = TimeSpan.Zero;

        public static void StartSynchronize()
        {
            if (ntpSynchronizer != null) { throw new InvalidOperationException("NTP Synchronization running."); }

            ntpSynchronizer = new NtpSynchronizer(NtpServer);
            // Runs on the synchronizer thread, so Offset and SynchronizeFinished are updated off
            // the caller's thread.
            ntpSynchronizer.Finished += (s, offset) =>
            {
                Offset = offset;
                StopSynchronize(true);
            };
            ntpSynchronizer.Start();
        }

        public static void StopSynchronize() { StopSynchronize(false); }

        private static void StopSynchronize(bool success)
        {
            // Guards against reporting twice; a manual stop reports false and sets no offset.
            if (ntpSynchronizer == null) { return; }
            ntpSynchronizer.Stop();
            ntpSynchronizer = null;

            if (SynchronizeFinished == null) { return; }
            SynchronizeFinished(typeof(UtcTimeSource), success);
        }
    }
}
