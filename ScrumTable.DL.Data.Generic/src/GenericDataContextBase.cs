/*
 * Base data context that builds the schema from the configured schema source, creates the storage,
 * and asks the subclass for a connection. It then handles loading, saving, serializing and change
 * exchange through that connection's data cache. ImportData gives the subclass's loader a chain of
 * import monitors. Once loading finishes without error, storage is marked initialized and the
 * connection's save manager starts; ExportData stops that save manager. ExportChanges and
 * ImportChanges exchange cache change sets only while connected. Each import is wrapped in
 * BeginUpdate and EndUpdate events, and EndUpdate carries the per-work-item sync errors.
 */
namespace ScrumTable.DL.Data.Generic
{
    using System;
    using System.Collections.Generic;
    using Cache;
    using Common;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using Common.Config.Driver;
    using ScrumTable.Common.EventHandling;
    using ScrumTable.Common.Monitoring;
    using Common.Serialization;
    using ScrumTable.Common.Threading;
    using Properties;
    using Services;
    using Schema;
    using Schema.ScrumTableV1;

    /// <summary>
    /// Generic data context that hosts common data functionality. 
    /// </summary>
    public abstract class GenericDataContextBase : DisposeBase, IDataContext
    {
        /// <summary>
        /// Assigned as the last step of the constructor, so Configuration returns null until the
        /// constructor has finished.
        /// </summary>
        private readonly IDriverConfig _config;

        /// <summary>
        /// Set to null by ReleaseManagedResources together with _connection, so Storage returns
        /// null after disposal.
        /// </summary>
        private DataStorage _storage;

        private DataConnectionBase _connection;

        private IDataSyncDispatcher _syncDispatcher;

        protected internal abstract IDataLoader DataLoader { get; }

        protected internal abstract IDataSaver DataSaver { get; }

        protected internal abstract IDataSaveManagerFactory DataSaveManagerFactory { get; }

        /// <summary>
        /// Called from the base constructor after Schema and storage exist but before _config is
        /// assigned; an override reading Configuration here gets null.
        /// </summary>
        protected abstract DataConnectionBase CreateDataConnection();

        /// <summary>
        /// Gets information about the driver and interface.
        /// </summary>
        /// <remarks>
        /// This property allows querying of driver specific information.
        /// </remarks>
        /// <value>
        /// The driver information.
        /// </value>
        /// <seealso cref="IDataContextInfo" />
        public IDataContextInfo DriverInformation { get; private set; }

        /// <summary>
        /// Gets an indication if the connection to a data resource file is available/connected or disconnected. 
        /// </summary>
        /// <value>The connection.</value>
        public IDataConnection Connection
        {
            get
            {
                return _connection;
            }
        }

        /// <summary>
        /// Gets the active data storage.
        /// </summary>
        /// <value>
        /// The active data storage.
        /// </value>
        /// <seealso cref="IDataStorage" />
        public IDataStorage Storage
        {
            get
            {
                return _storage;
            }
        }

        public IDriverConfig Configuration
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// Gets or sets the object that dispatches data I/O sync related traffic to sync itself with the UI thread.
        /// </summary>
        public IDataSyncDispatcher DataSyncDispatcher
        {
            get
            {
                return this._syncDispatcher;
            }
            set
            {
                // The assigned dispatcher is always wrapped in a new SafeDataSyncDispatcher, so
                // the getter returns the wrapper, not the instance that was set.
                this._syncDispatcher = new SafeDataSyncDispatcher(value);
            }
        }

        public ScrumTableV1Schema Schema { get; private set; }

        public CacheContext DataCache
        {
            get
            {
                // Delegates to the connection. After disposal _connection is null, so reading
                // this, or PropagateEvents, throws NullReferenceException.
                return this._connection.DataCache;
            }
        }

        public bool PropagateEvents
        {
            get
            {
                return this.DataCache.PropagateEvents;
            }
            set
            {
                this.DataCache.PropagateEvents = value;
            }
        }

        internal DataConnectionBase ConnectionInternal
        {
            get
            {
                return _connection;
            }
        }

        internal DataStorage StorageInternal
        {
            get
            {
                return _storage;
            }
        }

        /// <summary>
        /// Handlers added through the BeginUpdate and EndUpdate accessors are kept here and raised
        /// by OnBeginUpdate and OnEndUpdate.
        /// </summary>
        private readonly FastSmartWeakEvent<UpdateBeginEventHandler> _beginUpdateEvents = new FastSmartWeakEvent<UpdateBeginEventHandler>();

        private readonly FastSmartWeakEvent<UpdateEndEventHandler> _endUpdateEvents = new FastSmartWeakEvent<UpdateEndEventHandler>();

        protected GenericDataContextBase(IDataContextInfo driverInfo)
        {
            PreCondition.AssertNotNull(driverInfo, "driverInfo");
            PreCondition.AssertNotNull(driverInfo.ConfiguredSchemaSource, "schemaSource");
            PreCondition.AssertNotNull(driverInfo.ConfiguredDriverConfigSource, "driverConfigSource");
            this.DriverInformation = driverInfo;
            // Installs a default dispatcher, which the setter wraps, so ImportData always has one
            // even if the caller never sets DataSyncDispatcher.
            this.DataSyncDispatcher = new SyncDataDispatcher();
            this.Schema = SchemaFactory.CreateSchema(this.DriverInformation.ConfiguredSchemaSource.SourceData);
            // Storage is created before the connection, and the storage receives this partly built
            // context.
            this._storage = new DataStorage(this);
            this._connection = this.CreateDataConnection();
            this._config = this.DriverInformation.ConfiguredDriverConfigSource.SourceData;
        }

        /// <summary>
        /// Serializes the current data content into the provided <paramref name="fileSystemPath"/>.
        /// </summary>
        /// <param name="fileSystemPath">A file system path that denotes the physical location.</param>
        public void SerializeTo(string fileSystemPath)
        {
            EnsureNotDisposed();
            var serializer = new DataStorageSerializer(this.Schema);
            // Writes Storage to the given path, with references resolved through the connection
            // manager's currently selected connection.
            serializer.Serialize(fileSystemPath, Storage, new DataResolver(ConnectionInternal.ConnectionManager.Selected));
        }

        /// <summary>
        /// Serializes the current data content into the currently connected data source.
        /// </summary>
        public void Serialize()
        {
            // Uses the connection's moniker as the target path, so saving goes back to the source
            // the context was opened from.
            SerializeTo(Connection.ConnectionMoniker);
        }

        public void ImportData(ValueChain<string> idChain, IDataImportMonitor importMonitor)
        {
            EnsureNotDisposed();
            // The monitors nest from the inside out: the caller's monitor, then the time logger,
            // then the range monitor, then the callback monitor that runs LoadDataCompletedSync,
            // then the outermost DataImportMonitorSync, which routes notifications through
            // DataSyncDispatcher.
            this.DataLoader.LoadInitialData(this, idChain, new DataImportMonitorSync(DataSyncDispatcher, new CallbackDataImportMonitor(LoadDataCompletedSync, new RangeImportMonitor(new TimeLoggerImportMonitor(importMonitor)))));
        }

        public void ExportData(AsyncCallback callbackEvent)
        {
            // Exporting needs a loaded current project; without one the save manager is not
            // touched and an InvalidOperationException is thrown.
            if (ConnectionInternal.DataCache.CurrentProject == null)
            {
                throw new InvalidOperationException(Resources.ExcDataCtxExportDataFailed);
            }

            // Stopping the save manager is the export step, and callbackEvent is passed on to be
            // notified.
            ConnectionInternal.SaveManager.Stop(callbackEvent);
        }

        protected override void ReleaseManagedResources()
        {
            // The null check makes a second release do nothing. Storage is disposed in the same
            // branch because the constructor creates both together.
            if (this._connection != null)
            {
                this._connection.Dispose();
                this._storage.Dispose();
                this._storage = null;
                this._connection = null;
            }
        }

        public CacheDataChanges ExportChanges()
        {
            // When disconnected, an empty change set is returned instead of reading the cache.
            if (this.Connection.IsConnected)
            {
                return DataCache.GetCurrentChanges();
            }

            return new CacheDataChanges();
        }

        public void ImportChanges(CacheDataChanges toAccept)
        {
            PreCondition.AssertNotNull(toAccept, "toAccept");
            // When disconnected, incoming changes are dropped without merging and without raising
            // BeginUpdate or EndUpdate; toAccept must still be non-null.
            if (this.Connection.IsConnected)
            {
                // The handle from StartDataImport is disposed at the end of this block, also when
                // the merge throws.
                using (StartDataImport(toAccept))
                {
                    DataCache.MergeCurrentChanges(toAccept);
                }
            }
        }

        private IDisposable StartDataImport(CacheDataChanges toAccept)
        {
            // BeginUpdate is raised right away. EndUpdate is passed to the cache as a deferred
            // callback, and its error list is built from toAccept only when that callback runs.
            OnBeginUpdate(EventArgs.Empty);
            return DataCache.EnableEventPropagation(() => OnEndUpdate(new UpdateEndEventArgs(GetErrorPropagationData(toAccept))));
        }

        private IList<IDataSyncError> GetErrorPropagationData(CacheDataChanges toAccept)
        {
            // Capacity is sized for every work item to sync, although only those with errors are
            // added.
            IList<IDataSyncError> allErrors = new List<IDataSyncError>(toAccept.WorkItemsToSync.Count);
            foreach (var wiPair in toAccept.WorkItemsToSync)
            {
                if (wiPair.Value.HasError)
                {
                    // Looks up the id chain of the failed work item by its element id among the
                    // current project's work items, so the error can be tied to it.
                    var chainToError = this.DataCache.CurrentProject.WorkItems.TryGetChainById(wiPair.Value.Bucket.Element.Id);
                    // Each cache-level error of the item is converted to a DataSyncErrorInfo.
                    IList<IDataSyncErrorInfo> errors = wiPair.Value.Errors.Convert(ce => (IDataSyncErrorInfo) new DataSyncErrorInfo(ce));
                    allErrors.Add(new DataSyncError(chainToError, errors));
                }
            }

            return allErrors;
        }

        #region Event Handlers

        private void LoadDataCompletedSync(IAsyncResult result)
        {
            // The result must be a DataResult<object>, or the cast throws. On error, storage is
            // not marked initialized and the save manager is not started.
            if (!((DataResult<object>)result).HasError)
            {
                this.StorageInternal.OnInitialized();
                // The save manager starts only after initial data has loaded, so saving never runs
                // against a partly loaded cache.
                this.ConnectionInternal.SaveManager.Start();
            }
        }

        public event UpdateBeginEventHandler BeginUpdate
        {
            add { _beginUpdateEvents.Add(value); }
            remove { _beginUpdateEvents.Remove(value); }
        }

        public event UpdateEndEventHandler EndUpdate
        {
            add { _endUpdateEvents.Add(value); }
            remove { _endUpdateEvents.Remove(value); }
        }

        protected virtual void OnBeginUpdate(EventArgs e)
        {
            _beginUpdateEvents.Raise(this, e);
        }

        /// <summary>
        /// Virtual so subclasses can add behavior. The base raises the event to all registered
        /// handlers with this context as sender.
        /// </summary>
        protected virtual void OnEndUpdate(UpdateEndEventArgs e)
        {
            _endUpdateEvents.Raise(this, e);
        }

        #endregion
    }
}
