using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ScrumTable.Common.Monitoring;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// Loads a list of tokens on a thread pool thread as one part of an import: each token is
    /// loaded, then handed to the caller, and the progress of the part is reported to the
    /// monitor. The callback gets a DataResult carrying the error that stopped the load, if any.
    /// </summary>
    public class AsyncDataLoader<T>
    {
        private readonly IDisposableObject _owner;
        private readonly IDataImportMonitor _importMonitor;
        private readonly string _partName;
        private readonly Action<IDataResult> _callback;

        public AsyncDataLoader(IDisposableObject owner, IDataImportMonitor importMonitor, string partName, Action<IDataResult> callback)
        {
            PreCondition.AssertNotNull(owner, "owner");
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(callback, "callback");

            _owner = owner;
            _importMonitor = importMonitor;
            _partName = partName;
            _callback = callback;
        }

        public void LoadAsync(IEnumerable<T> tokens, Action<T> load, Action<T> loaded)
        {
            PreCondition.AssertNotNull(tokens, "tokens");
            PreCondition.AssertNotNull(load, "load");
            PreCondition.AssertNotNull(loaded, "loaded");

            IList<T> toLoad = tokens.ToList();
            ThreadPool.QueueUserWorkItem(state => Load(toLoad, load, loaded));
        }

        private void Load(IList<T> tokens, Action<T> load, Action<T> loaded)
        {
            Exception error = null;
            _importMonitor.StartSubProgress(_partName);
            try
            {
                for (int i = 0; i < tokens.Count && !_owner.IsDisposed; ++i)
                {
                    load(tokens[i]);
                    loaded(tokens[i]);
                    _importMonitor.ReportProgress(_partName, i + 1, tokens.Count);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            _importMonitor.EndSubProgress(_partName, error);
            _callback(new DataResult(error));
        }
    }
}
