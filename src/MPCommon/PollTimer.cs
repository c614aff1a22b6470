/*
 * Runs an action from repeated Poll calls once TimeOut has passed since the last run or restart.
 * It has no thread of its own, so the action runs on the polling thread. ForceInvoke restarts the
 * clock before calling the action, and re-enabling restarts it too, so a full TimeOut passes
 * before the next run. For example, with a 5 s TimeOut a Poll at 4.9 s does nothing and a Poll at
 * 5 s runs the action.
 */
using System;

namespace MPCommon
{
    public class PollTimer
    {
        private readonly Action action;
        private DateTime lastCall;

        private bool enabled = true;

        public PollTimer(Action action, TimeSpan timeOut)
        {
            if (action == null) { throw new ArgumentNullException("action"); }

            this.action = action;
            Restart(timeOut);
        }

        public TimeSpan TimeOut { get; private set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value) { return; }
                if (value) { Restart(); } else { enabled = false; }
            }
        }

        public void Restart()
        {
            lastCall = DateTime.UtcNow;
            enabled = true;
        }

        public void Restart(TimeSpan timeOut)
        {
            TimeOut = timeOut;
            Restart();
        }

        public void Poll()
        {
            if (!enabled) { return; }
            if (lastCall + TimeOut <= DateTime.UtcNow) { ForceInvoke(); }
        }

        public void ForceInvoke()
        {
            Restart();
            action.Invoke();
        }
    }
}
