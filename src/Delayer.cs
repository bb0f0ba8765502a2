/*
 * Runs a named public method on a target object once, after a delay, on the dispatcher thread.
 * Delay only builds the instance and its timer, and nothing happens until With is called with the
 * wait in seconds. On the first tick the method is found by name through reflection and invoked
 * with the stored arguments. The timer is then stopped and detached.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Reflection;

namespace Minefield
{
    public class Delayer
    {
        protected object[] mParameters;
        protected string mMethodName;
        protected object mTarget;
        protected DispatcherTimer mTimer;

        /// <summary>
        /// Holds each delayer from construction until its tick has run.
        /// </summary>
        protected static List<Delayer> mDelayers = new List<Delayer>();

        public static Delayer Delay(object aTarget, string aMethodName, params object[] aList)
        {
            return new Delayer(aTarget, aMethodName, aList);
        }

        public Delayer(object aTarget, string aMethodName, object[] aList)
        {
            mParameters = aList;
            mTarget = aTarget;
            mMethodName = aMethodName;

            mTimer = new DispatcherTimer();

            mDelayers.Add(this);
            mTimer.Tick += new EventHandler(mTimer_Tick);
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            this.mTarget.GetType().GetMethod(mMethodName).Invoke(this.mTarget, mParameters);

            mDelayers.Remove(this);
            mTimer.Stop();
            mTimer.Tick -= new EventHandler(mTimer_Tick);
            mTimer = null;
        }
        public void With(double aSeconds)
        {
            // Converts seconds to milliseconds, so With(2) sets a 2000 ms interval.
            mTimer.Interval = TimeSpan.FromMilliseconds(aSeconds * 1000);
            mTimer.Start();
        }
    }
}
