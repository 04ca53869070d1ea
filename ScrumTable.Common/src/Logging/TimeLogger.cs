using System;
using System.Diagnostics;
using ScrumTable.Common.Properties;

namespace ScrumTable.Common.Logging
{
    /// <summary>
    /// Measures the time until it is disposed and logs it under the category T, if enabled.
    /// </summary>
    public sealed class TimeLogger<T> : IDisposable
    {
        private readonly bool _enabled;
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public TimeLogger(bool enabled, string name)
        {
            _enabled = enabled;
            _name = name;
        }

        public void Dispose()
        {
            _watch.Stop();
            if (_enabled)
            {
                Logger<T>.Debug(string.Format(Resources.LogTimeMeasure, _name, _watch.Elapsed.TotalSeconds));
            }
        }
    }
}
