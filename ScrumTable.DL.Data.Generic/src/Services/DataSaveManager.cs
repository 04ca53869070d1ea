/*
 * Writes the cache's pending changes to a driver's data source, at intervals and once more on
 * stop. DataSaveManager lets a DataSaveTimer call OnTick, which saves and then starts the timer
 * again unless the manager is disposed. Stop disposes the timer, saves once, and passes the
 * outcome to the callback as a CancellableDataResult whose Cancel builds a new timer and restarts.
 * Each save exports on the sync dispatcher, writes either on the dispatcher or through the saver's
 * async path, then imports the marked changes back on the dispatcher, all under one lock so that a
 * tick and a stop cannot save at once.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Properties;

namespace ScrumTable.DL.Data.Generic.Services
{
    /// <summary>
    /// Saves the changes of a data context while it runs, and once more when it is stopped.
    /// </summary>
    public interface IDataSaveManager : IDisposable
    {
        void Start();

        /// <summary>
        /// Stops saving after a last save; the callback gets an ICancellableDataResult whose
        /// Cancel starts saving again.
        /// </summary>
        void Stop(AsyncCallback callback);
    }

    public interface IDataSaveManagerFactory
    {
        IDataSaveManager Create(GenericDataContextBase dataContext);
    }

    /// <summary>
    /// Creates save managers that save the changes every few seconds.
    /// </summary>
    public class DataSaveManagerFactory : IDataSaveManagerFactory
    {
        public IDataSaveManager Create(GenericDataContextBase dataContext)
        {
            return new DataSaveManager(dataContext);
        }
    }

    /// <summary>
    /// Creates save managers that save nothing, for drivers whose data is not to be written.
    /// </summary>
    public class NullDataSaveManagerFactory : IDataSaveManagerFactory
    {
        public IDataSaveManager Create(GenericDataContextBase dataContext)
        {
            return new NullDataSaveManager();
        }

        private class NullDataSaveManager : DisposeBase, IDataSaveManager
        {
            public void Start()
            {
            }

            public void Stop(AsyncCallback callback)
            {
                // Reports the data as accepted, with no error and no cancel action, so calling
                // Cancel on this result does nothing.
                if (callback != null) { callback(new CancellableDataResult(null, true, null)); }
            }
        }
    }

    internal class DataSaveManager : DisposeBase, IDataSaveManager
    {
        private readonly GenericDataContextBase _dataContext;
        /// <summary>
        /// Not readonly because Restart disposes the current timer and replaces it with a new one.
        /// </summary>
        private DataSaveTimer _timer;
        private readonly object _saveLock = new object();

        internal DataSaveManager(GenericDataContextBase dataContext)
        {
            PreCondition.AssertNotNull(dataContext, "dataContext");

            _dataContext = dataContext;
            _timer = new DataSaveTimer(OnTick);
        }

        public void Start()
        {
            Logger<DataSaveManager>.Info(Resources.LogDataSvMngrStart);
            _timer.Start();
        }

        public void Stop(AsyncCallback callback)
        {
            // The timer is disposed first so that no further tick begins; a save already under way
            // from a tick finishes before the final save, since both take the save lock.
            _timer.Dispose();
            Exception error = null;
            bool accepted;
            try
            {
                accepted = SaveChanges();
            }
            catch (Exception e)
            {
                Logger<DataSaveManager>.Error(Resources.ExcDataSaveMngrAcceptChanges, e);
                error = e;
                accepted = false;
            }
            if (callback != null)
            {
                // Restart is passed as the cancel action, so a caller who calls Cancel on the
                // result resumes saving at intervals.
                callback(new CancellableDataResult(error, accepted, Restart));
            }
        }

        protected override void ReleaseManagedResources()
        {
            _timer.Dispose();
        }

        private void Restart()
        {
            _timer.Dispose();
            // A new timer is built because Stop has already disposed the old one.
            _timer = new DataSaveTimer(OnTick);
            Start();
        }

        private void OnTick()
        {
            Logger<DataSaveManager>.Debug(Resources.LogDataSvMngrOnTick);
            try
            {
                SaveChanges();
            }
            catch (Exception e)
            {
                Logger<DataSaveManager>.Error(Resources.ExcDataSaveMngrAcceptChanges, e);
            }
            // The timer is started again only after this tick's save, and not at all once the
            // manager is disposed.
            if (!IsDisposed)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Takes the changes, saves them and merges them back; tells whether all were saved.
        /// </summary>
        private bool SaveChanges()
        {
            lock (_saveLock)
            {
                CacheDataChanges changes = null;
                // The export runs on the sync dispatcher and assigns the captured local, which is
                // read right after Invoke returns.
                _dataContext.DataSyncDispatcher.Invoke(() => changes = _dataContext.ExportChanges());
                // When nothing is exported, or nothing has changed, the save counts as successful
                // and nothing is written or imported.
                if (changes == null || changes.ChangedElementCount == 0)
                {
                    return true;
                }

                Logger<DataSaveManager>.Info(Resources.LogDataSvMngrOnSaveChangesToServer);
                // In async mode the saver gets only the connection manager, moniker and schema,
                // not the context, and is not called on the dispatcher; otherwise it runs on the
                // dispatcher with the whole context.
                if (_dataContext.DataSaver.UseAsync)
                {
                    _dataContext.DataSaver.SyncChangesAsync(
                        new AsyncDataContextInfo
                            {
                                ConnectionManager = _dataContext.Connection.ConnectionManager,
                                ConnectionMoniker = _dataContext.Connection.ConnectionMoniker,
                                Schema = _dataContext.Schema
                            },
                        changes);
                }
                else
                {
                    _dataContext.DataSyncDispatcher.Invoke(() => _dataContext.DataSaver.SyncChanges(_dataContext, changes));
                }
                // In both modes, the changes as the saver marked them are merged back into the
                // cache on the dispatcher.
                _dataContext.DataSyncDispatcher.Invoke(() => _dataContext.ImportChanges(changes));
                Logger<DataSaveManager>.Info(Resources.LogDataSvMngrOnSaveChangesToServerCompleted);

                // Only work items and iterations are checked for errors; any single one with an
                // error makes the result false, so three saved work items plus one refused
                // iteration still give false.
                foreach (var pair in changes.WorkItemsToSync.Values) { if (pair.HasError) { return false; } }
                foreach (var pair in changes.IterationsToSync.Values) { if (pair.HasError) { return false; } }
                return true;
            }
        }
    }

    /// <summary>
    /// The end of a save: whether the data was taken, and how to go on saving.
    /// </summary>
    public class CancellableDataResult : DataResult, ICancellableDataResult
    {
        private readonly Action _cancel;

        public CancellableDataResult(Exception error, bool dataAccepted, Action cancel)
            : base(error)
        {
            DataAccepted = dataAccepted;
            _cancel = cancel;
        }

        public bool DataAccepted { get; private set; }

        public void Cancel()
        {
            // Without a cancel action, Cancel does nothing.
            if (_cancel != null) { _cancel(); }
        }
    }
}
