/*
 * Measures the offset between the local clock and an NTP server on one background thread, then
 * reports it once through Finished. Each round resolves the server name, sends five requests,
 * waits up to two seconds for three replies and averages whatever replies arrived; a round with no
 * replies is repeated. Replies arrive in NtpResponseReceived and are gathered under a lock shared
 * with the averaging step. Finished is raised on the background thread, and an instance starts
 * only once because thread is never cleared.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Ntp;

namespace MPCommon
{
    public class NtpSynchronizer
    {
        private const int SendRequests = 5;
        private const int CompleteRequests = 3;

        private readonly string server;
        private IPAddress serverAddress;

        private NtpRequest request;

        private Thread thread;
        private volatile bool stop;

        private readonly List<TimeSpan> responses = new List<TimeSpan>(CompleteRequests);
        /// <summary>
        /// Set once CompleteRequests replies have arrived, letting the round end before NtpTimeout.
        /// </summary>
        private readonly ManualResetEventSlim roundCompleted = new ManualResetEventSlim();

        private static readonly TimeSpan NtpTimeout = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan DnsResolveRetryTimeout = TimeSpan.FromSeconds(1);

        public event EventHandler<TimeSpan> Finished;

        public NtpSynchronizer(string server)
        {
            if (string.IsNullOrEmpty(server)) { throw new ArgumentException("server"); }

            this.server = server;
        }

        public void Start()
        {
            if (thread != null) { throw new InvalidOperationException("NTP Synchronization running."); }

            thread = new Thread(Synchronize);
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }

        public void Stop()
        {
            if (thread == null) { return; }
            // Only raises the flag. The thread ends at its next check, which can come after a
            // pending wait of up to NtpTimeout or a DNS retry sleep.
            stop = true;
        }

        private void Synchronize()
        {
            while (!stop)
            {
                GetServerAddress();
                if (stop) { break; }
                request = NtpRequest.Create(serverAddress, NtpResponseReceived);
                roundCompleted.Reset();
                for (int i = 0; i < SendRequests; ++i) { request.Send(); }
                roundCompleted.Wait(NtpTimeout);
                request.Close();
                TimeSpan offset;
                if (!GetResponsesOffset(out offset)) { continue; }
                // Stop sets the flag before Finished is raised, so the loop exits after this
                // single report.
                Stop();
                Finished?.Invoke(this, offset);
            }
        }

        private void GetServerAddress()
        {
            // Retries name resolution every second until it succeeds or Stop is called; the stop
            // check after the call covers an address left unresolved.
            while (!stop)
            {
                serverAddress = LiteNetLibUtils.ResolveAddress(server);
                if (serverAddress != null) { break; }
                Thread.Sleep(DnsResolveRetryTimeout);
            }
        }

        private void NtpResponseReceived(NtpPacket packet)
        {
            // A null packet is a failed request: it has no offset and does not count toward
            // completing the round.
            if (packet == null) { return; }
            TimeSpan offset = packet.CorrectionOffset;

            lock (responses)
            {
                responses.Add(offset);
                if (responses.Count < CompleteRequests) { return; }
                roundCompleted.Set();
            }
        }

        private bool GetResponsesOffset(out TimeSpan offset)
        {
            lock (responses)
            {
                offset = TimeSpan.Zero;

                if (responses.Count <= 0) { return false; }

                foreach (TimeSpan time in responses) { offset += time; }
                // The mean is taken over however many replies arrived, e.g. offsets of 10, 20 and
                // 30 ms give 20 ms. Clearing the list leaves it empty for the next round.
                offset = TimeSpan.FromSeconds(offset.TotalSeconds / responses.Count);
                responses.Clear();

                return true;
            }
        }
    }
}
