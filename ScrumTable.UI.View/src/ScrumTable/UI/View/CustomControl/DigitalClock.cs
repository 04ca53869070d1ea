/*
 * A one-second dispatcher timer redraws the label with the time since _start, which both the
 * constructor and Reset set to now. Dispose stops the timer so that it no longer ticks.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ScrumTable.UI.View.CustomControl
{
    /// <summary>
    /// Shows the time passed since it was started or last reset, as minutes and seconds.
    /// </summary>
    public class DigitalClock : Label, IDisposable
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DateTime _start = DateTime.Now;

        public DigitalClock()
        {
            _timer.Tick += (sender, e) => Show();
            _timer.Start();
            Show();
        }

        public void Reset()
        {
            _start = DateTime.Now;
            Show();
        }

        public void Dispose()
        {
            _timer.Stop();
        }

        private void Show()
        {
            TimeSpan passed = DateTime.Now - _start;
            // Minutes are total minutes and do not wrap at an hour: 75 minutes and 5 seconds shows
            // as 75:05.
            Content = string.Format("{0:00}:{1:00}", (int)passed.TotalMinutes, passed.Seconds);
        }
    }
}
