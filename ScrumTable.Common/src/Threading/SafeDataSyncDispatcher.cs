using System;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Properties;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// Hands actions on to another dispatcher, or runs them at once where there is none; an
    /// exception an action throws is logged and goes no further.
    /// </summary>
    public class SafeDataSyncDispatcher : IDataSyncDispatcher
    {
        private readonly IDataSyncDispatcher _inner;

        public SafeDataSyncDispatcher(IDataSyncDispatcher inner)
        {
            _inner = inner;
        }

        public void BeginInvoke(Action action)
        {
            PreCondition.AssertNotNull(action, "action");
            if (_inner == null) { Run(action); }
            else { _inner.BeginInvoke(() => Run(action)); }
        }

        public void Invoke(Action action)
        {
            PreCondition.AssertNotNull(action, "action");
            if (_inner == null) { Run(action); }
            else { _inner.Invoke(() => Run(action)); }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception catched)
            {
                Logger<SafeDataSyncDispatcher>.Error(string.Format(Resources.ExcSyncDispError, catched.Message), catched);
            }
        }
    }
}
