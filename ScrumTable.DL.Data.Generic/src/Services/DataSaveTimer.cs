/*
 * Runs a callback once, DataSaveInterval milliseconds after each Start, on the System.Timers.Timer
 * thread. Because AutoReset is off, the caller must call Start again to schedule another run.
 */
namespace ScrumTable.DL.Data.Generic.Services
{
    using System;
    using System.Timers;
    using ScrumTable.Common;

    internal class DataSaveTimer : DisposeBase
    {
        private const int DataSaveInterval = 2000;
        private readonly Timer _timer;
        private readonly Action _callback;
        /// <summary>
        /// Volatile so the timer thread sees the flag cleared by ReleaseManagedResources and skips
        /// a callback that fires during disposal.
        /// </summary>
        private volatile bool _enabled;

        internal DataSaveTimer(Action callback)
        {
            PreCondition.AssertNotNull(callback, "callback");
            _callback = callback;
            this._timer = new Timer(DataSaveInterval);
            this._timer.AutoReset = false;
            this._timer.Elapsed += TimerCallback;
        }

        public void Start()
        {
            _enabled = true;
            _timer.Start();
        }

        protected override void ReleaseManagedResources()
        {
            // The flag is cleared before the timer stops, so an Elapsed event already in flight
            // does not invoke the callback.
            _enabled = false;
            _timer.Stop();
            _timer.Elapsed -= TimerCallback;
            _timer.Dispose();
        }

        private void TimerCallback(object sender, ElapsedEventArgs e)
        {
            if (_enabled)
            {
                _callback();
            }
        }
    }
}
