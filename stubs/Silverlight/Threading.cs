// Stand-in for the Silverlight 1.1 plug-in's System.Windows.Threading: timers on one clock that
// only the host advances, so nothing waits for real time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private object mPending;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            mPending = Clock.Schedule(Interval, OnTick);
        }

        public void Stop()
        {
            Clock.Cancel(mPending);
            mPending = null;
        }

        /// <summary>
        /// The next tick is scheduled before the handlers run, so a Stop in them cancels it.
        /// </summary>
        private void OnTick()
        {
            mPending = Clock.Schedule(Interval, OnTick);
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The plug-in's one clock: what is due runs in time order, and at equal times in the order it
    /// was scheduled, when the host advances the clock past it.
    /// </summary>
    internal static class Clock
    {
        private class Pending
        {
            public TimeSpan mDue;
            public Action mAction;
        }

        private static List<Pending> mPending = new List<Pending>();
        private static TimeSpan mNow;

        public static object Schedule(TimeSpan aDelay, Action aAction)
        {
            Pending aPending = new Pending { mDue = mNow + (aDelay > TimeSpan.Zero ? aDelay : TimeSpan.Zero), mAction = aAction };
            mPending.Add(aPending);
            return aPending;
        }

        public static void Cancel(object aPending)
        {
            mPending.Remove(aPending as Pending);
        }

        public static void Advance(TimeSpan aSpan)
        {
            TimeSpan aEnd = mNow + aSpan;
            Pending aNext;
            while ((aNext = mPending.Where(p => p.mDue <= aEnd).MinBy(p => p.mDue)) != null)
            {
                mPending.Remove(aNext);
                mNow = aNext.mDue;
                aNext.mAction();
            }
            mNow = aEnd;
        }

        public static void Reset()
        {
            mPending.Clear();
            mNow = TimeSpan.Zero;
        }
    }
}
