/*
 * Adapts System.Threading.Timer to ITimer. Start and Stop reconfigure the one underlying timer
 * through Change, and each tick raises Elapsed from the timer's callback, which runs on a
 * thread-pool thread.
 */
using System;
using System.Threading;

namespace GALVONIA.ZalmetroDRV.Utils
{
    /// <summary>
    /// Timer, which raises events using System.Threading.Timer        
    /// </summary>
    internal sealed class ThreadingTimer : ITimer
    {
        private System.Threading.Timer timer;

        #region ITimer Members

        /// <summary>
        /// An infinite due time and period create the timer stopped until Start is called.
        /// </summary>
        public ThreadingTimer()
            : this(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite)
        {
        }

        public ThreadingTimer(int dueTime, int period)
        {
            timer = new System.Threading.Timer(new TimerCallback(TimerCallback), null, dueTime, period);
        }

        public void Start(int dueTime, int period)
        {
            timer.Change(dueTime, period);
        }

        public void Stop()
        {
            timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Ticks that arrive while Elapsed has no subscriber are dropped.
        /// </summary>
        private void TimerCallback(object state)
        {
            if (Elapsed != null)
                Elapsed(this, EventArgs.Empty);
        }

        public event EventHandler Elapsed;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the underlying System.Threading.Timer.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();
        }

        #endregion
    }
}
