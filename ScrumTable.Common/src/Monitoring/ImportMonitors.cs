/*
 * Three decorators of IDataImportMonitor, each passing every call on to another monitor: one
 * routes the calls through a dispatcher, one clamps the reported values into their range and one
 * logs each step first. Any of them can wrap another, since each takes any monitor. Only the
 * logging one accepts a null monitor, in which case it only logs.
 */
using System;
using System.Diagnostics;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Properties;
using ScrumTable.Common.Threading;

namespace ScrumTable.Common.Monitoring
{
    /// <summary>
    /// Passes the progress of an import on to another monitor through a dispatcher, so that the
    /// monitor hears of it on the dispatcher's thread.
    /// </summary>
    public class DataImportMonitorSync : IDataImportMonitor
    {
        private readonly IDataSyncDispatcher _dispatcher;
        private readonly IDataImportMonitor _decorator;

        public DataImportMonitorSync(IDataSyncDispatcher dispatcher, IDataImportMonitor decorator)
        {
            PreCondition.AssertNotNull(dispatcher, "dispatcher");
            PreCondition.AssertNotNull(decorator, "decorator");

            _dispatcher = dispatcher;
            _decorator = decorator;
        }

        public void StartSubProgress(string identifier)
        {
            // Each call becomes a lambda handed to the dispatcher, which decides where the wrapped
            // monitor runs; the captured parameters are not changed afterwards.
            _dispatcher.Invoke(() => _decorator.StartSubProgress(identifier));
        }

        public void ReportProgress(string identifier, byte current)
        {
            _dispatcher.Invoke(() => _decorator.ReportProgress(identifier, current));
        }

        public void ReportProgress(string identifier, int current, int max)
        {
            _dispatcher.Invoke(() => _decorator.ReportProgress(identifier, current, max));
        }

        public void EndSubProgress(string identifier, Exception e)
        {
            _dispatcher.Invoke(() => _decorator.EndSubProgress(identifier, e));
        }
    }

    /// <summary>
    /// Keeps the reported progress within its range: percentages up to 100, counts from 0 up to
    /// their maximum.
    /// </summary>
    public class RangeImportMonitor : IDataImportMonitor
    {
        private readonly IDataImportMonitor _decorator;

        public RangeImportMonitor(IDataImportMonitor decorator)
        {
            PreCondition.AssertNotNull(decorator, "decorator");
            _decorator = decorator;
        }

        public void StartSubProgress(string identifier)
        {
            _decorator.StartSubProgress(identifier);
        }

        public void ReportProgress(string identifier, byte current)
        {
            // Percentages above 100 become 100, so 150 is reported as 100; a byte cannot fall
            // below 0.
            _decorator.ReportProgress(identifier, Math.Min(current, (byte)100));
        }

        public void ReportProgress(string identifier, int current, int max)
        {
            // A negative maximum becomes 0 first, then the current value is clamped into 0..max:
            // current 12 with max 10 gives 10, current -3 gives 0, and max -5 gives 0 of 0.
            max = Math.Max(max, 0);
            _decorator.ReportProgress(identifier, Math.Max(0, Math.Min(current, max)), max);
        }

        public void EndSubProgress(string identifier, Exception e)
        {
            _decorator.EndSubProgress(identifier, e);
        }
    }

    /// <summary>
    /// Logs each step of an import with the time since the import began, and passes it on to
    /// another monitor where there is one.
    /// </summary>
    public class TimeLoggerImportMonitor : IDataImportMonitor
    {
        private readonly IDataImportMonitor _decorator;
        /// <summary>
        /// Starts at construction, so every logged time is measured from when this monitor was
        /// created.
        /// </summary>
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public TimeLoggerImportMonitor(IDataImportMonitor decorator)
        {
            _decorator = decorator;
        }

        public void StartSubProgress(string identifier)
        {
            // Logged before forwarding, so the step is in the log even if the wrapped monitor
            // throws.
            Logger<TimeLoggerImportMonitor>.Debug(string.Format(Resources.LogTimeLoggerSubProgressStart, identifier, _watch.Elapsed));
            if (_decorator != null) { _decorator.StartSubProgress(identifier); }
        }

        public void ReportProgress(string identifier, byte current)
        {
            // Only the percentage is logged here, not the identifier or time.
            Logger<TimeLoggerImportMonitor>.Debug(string.Format(Resources.LogTimeLoggerReportProgress, current));
            if (_decorator != null) { _decorator.ReportProgress(identifier, current); }
        }

        public void ReportProgress(string identifier, int current, int max)
        {
            // Only the maximum is logged; the current count is passed on but not written.
            Logger<TimeLoggerImportMonitor>.Debug(string.Format(Resources.LogTimeLoggerReportProgressMax, max));
            if (_decorator != null) { _decorator.ReportProgress(identifier, current, max); }
        }

        public void EndSubProgress(string identifier, Exception e)
        {
            // The elapsed time here, minus the one logged at start, gives the duration of the
            // sub-progress.
            Logger<TimeLoggerImportMonitor>.Debug(string.Format(Resources.LogTimeLoggerEndSubProgress, identifier, _watch.Elapsed));
            if (_decorator != null) { _decorator.EndSubProgress(identifier, e); }
        }
    }
}
