/*
 * Tests of NtpSynchronizer against a local NtpServer and against a host that cannot be resolved.
 * With the server, the Finished event carries the clock offset and is raised once; with the failed
 * lookup, the worker thread keeps retrying until Stop.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using MPCommon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Both tests use UDP port 123 of this machine, so they share one class and never run in parallel.
    /// </summary>
    public class NtpTests
    {
        [Fact]
        public void SynchronizerFinishesOnceWithTheServersOffset()
        {
            using (NtpServer server = new NtpServer())
            {
                // The server answers on loopback port 123 with a clock 500 ms ahead.
                server.Start(new IPEndPoint(IPAddress.Loopback, 123), TimeSpan.FromMilliseconds(500));
                NtpSynchronizer synchronizer = new NtpSynchronizer("127.0.0.1");
                int finished = 0;
                TimeSpan offset = TimeSpan.Zero;
                // Finished may be raised on another thread, so the counter is incremented
                // atomically and polled for up to 3 s.
                synchronizer.Finished += (sender, value) => { offset = value; Interlocked.Increment(ref finished); };

                synchronizer.Start();

                Assert.True(SpinWait.SpinUntil(() => finished > 0, 3000));
                Assert.InRange(offset.TotalMilliseconds, 400, 600);
                // Waiting another 500 ms shows that Finished is not raised a second time.
                Thread.Sleep(500);
                Assert.Equal(1, finished);
            }
        }

        [Fact]
        public void UnresolvableServerKeepsRetryingUntilStopped()
        {
            NtpSynchronizer synchronizer = new NtpSynchronizer("no-such-host.invalid");
            bool finished = false;
            synchronizer.Finished += (sender, value) => finished = true;
            synchronizer.Start();
            // The worker thread is read from the private "thread" field so the test can watch its
            // lifetime.
            Thread thread = (Thread)typeof(NtpSynchronizer).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(synchronizer);

            Thread.Sleep(1500);
            Assert.True(thread.IsAlive);
            synchronizer.Stop();

            // Stop must end the thread within 3 s, and Finished must never have been raised.
            Assert.True(thread.Join(3000));
            Assert.False(finished);
        }
    }
}
