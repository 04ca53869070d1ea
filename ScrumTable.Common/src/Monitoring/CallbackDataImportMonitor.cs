/*
 * Decorates an import monitor so that a callback fires when the first started sub-progress ends.
 * Every progress call is passed to the wrapped monitor first. The identifier of the first
 * StartSubProgress is remembered, and its EndSubProgress invokes the callback with the error and
 * then clears the identifier, so the next start arms it again.
 */
using System;
using ScrumTable.Common.Threading;

namespace ScrumTable.Common.Monitoring
{
    public class CallbackDataImportMonitor : IDataImportMonitor
    {
        private readonly AsyncCallback _callback;
        private string _identifier;
        private readonly IDataImportMonitor _decorator;

        public CallbackDataImportMonitor(AsyncCallback callback, IDataImportMonitor decorator)
        {
            PreCondition.AssertNotNull(callback, "callback");

            _decorator = decorator;
            _callback = callback;
        }

        #region IDataImportMonitor Members

        public void StartSubProgress(string identifier)
        {
            _decorator.StartSubProgress(identifier);

            // Sub-progress steps started while one is tracked are ignored; e.g. start A, start B,
            // end B does nothing, and end A fires the callback.
            if (string.IsNullOrEmpty(_identifier))
            {
                _identifier = identifier;
            }
        }

        public void ReportProgress(string identifier, byte current)
        {
            _decorator.ReportProgress(identifier, current);
        }

        public void ReportProgress(string identifier, int current, int max)
        {
            _decorator.ReportProgress(identifier, current, max);
        }

        public void EndSubProgress(string identifier, Exception e)
        {
            _decorator.EndSubProgress(identifier, e);

            if (identifier == _identifier)
            {
                // The result carries no data, only the exception, which is null on success.
                _callback(new DataResult<object>(null, e));
                _identifier = null;
            }
        }

        #endregion
    }
}
