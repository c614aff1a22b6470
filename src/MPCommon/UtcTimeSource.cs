using System;
using System.Threading;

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
            // Guards against reporting twice, also when a manual stop and the finish overlap on two
            // threads; a manual stop reports false and sets no offset.
            NtpSynchronizer synchronizer = Interlocked.Exchange(ref ntpSynchronizer, null);
            if (synchronizer == null) { return; }
            synchronizer.Stop();

            if (SynchronizeFinished == null) { return; }
            SynchronizeFinished(typeof(UtcTimeSource), success);
        }
    }
}
