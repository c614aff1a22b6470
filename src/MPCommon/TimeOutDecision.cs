/*
 * Throttles with a timestamp the caller owns. CheckAndSet returns true and stores now only once
 * TimeOut has passed since that time, e.g. 1 s after the stored value; Reset sets the time to
 * MinValue so the next check passes.
 */
using System;

namespace MPCommon
{
    public struct TimeOutDecision
    {
        public TimeSpan TimeOut;

        public TimeOutDecision(TimeSpan timeOut) { TimeOut = timeOut; }

        public void Reset(out DateTime time) { time = DateTime.MinValue; }
        public void Set(out DateTime time) { time = DateTime.UtcNow; }

        public bool CheckAndSet(ref DateTime time)
        {
            DateTime now = DateTime.UtcNow;
            if (time + TimeOut > now) { return false; }
            time = now;
            return true;
        }
    }
}
