using System;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Properties;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The connection of a data context to its data source: the driver checks the moniker, the
    /// loader reads the projects into the cache, and the save manager saves changes while
    /// connected.
    /// </summary>
    public abstract class DataConnectionBase : DisposeBase, IDataConnection
    {
        protected DataConnectionBase(GenericDataContextBase dataContext)
        {
            PreCondition.AssertNotNull(dataContext, "dataContext");
            DataContext = dataContext;
        }

        public GenericDataContextBase DataContext { get; private set; }

        public bool IsConnected
        {
            get { return (ConnectionState & ConnectionState.Connected) != 0; }
        }

        public ConnectionState ConnectionState { get; private set; }

        public ConnectionInformationManager ConnectionManager { get; private set; }

        public string ConnectionMoniker { get; private set; }

        public CacheContext DataCache { get; private set; }

        internal IDataSaveManager SaveManager { get; private set; }

        /// <summary>
        /// Checks the moniker the user gave and returns what the driver connects to (e.g. the
        /// path of the data file); throws with the driver's message where it names nothing.
        /// </summary>
        protected abstract string ValidateMoniker(string moniker);

        /// <summary>
        /// Connects and loads the projects; the callback gets the outcome as a DataResult.
        /// </summary>
        public void Connect(ConnectionInformationManager connectionCtx, AsyncCallback callback, string dataMoniker)
        {
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");
            PreCondition.AssertNotNull(callback, "callback");

            try
            {
                ConnectionManager = connectionCtx;
                ConnectionMoniker = ValidateMoniker(dataMoniker);
            }
            catch (Exception e)
            {
                Logger<DataConnectionBase>.Warn(e.Message, e);
                callback(new DataResult<CacheContext>(null, e));
                return;
            }

            DataContext.DataLoader.LoadConnectionData(DataContext, result =>
                {
                    DataResult<CacheContext> loaded = (DataResult<CacheContext>)result;
                    if (!loaded.HasError)
                    {
                        DataCache = loaded.Data;
                        ConnectionState = ConnectionState.Connected;
                        SaveManager = DataContext.DataSaveManagerFactory.Create(DataContext);
                        DataContext.StorageInternal.OnConnected();
                    }
                    callback(result);
                });
        }

        /// <summary>
        /// Saves the changes made so far and goes on as the given member, whose login data the
        /// connection holds.
        /// </summary>
        public void ChangeUser(IDataObject credentialsObject, AsyncCallback callbackEvent)
        {
            string memberId = GetMemberBackEndId(credentialsObject);
            DataContext.ExportData(result =>
                {
                    ICancellableDataResult saved = (ICancellableDataResult)result;
                    if (saved.DataAccepted)
                    {
                        ConnectionManager.Select(memberId);
                        saved.Cancel();
                    }
                    if (callbackEvent != null) { callbackEvent(result); }
                });
        }

        public void ChangeUser(IDataObject credentialsObject)
        {
            ConnectionManager.Select(GetMemberBackEndId(credentialsObject));
        }

        public void Disconnect()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(Resources.ExcDatConAlreadyDisconnected);
            }
            DataContext.StorageInternal.OnDisconnected();
            SaveManager.Dispose();
            SaveManager = null;
            DataCache.Dispose();
            DataCache = null;
            ConnectionState = ConnectionState.Disconnected;
        }

        protected override void ReleaseManagedResources()
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }

        private string GetMemberBackEndId(IDataObject credentialsObject)
        {
            if (!(credentialsObject is MemberDataObject))
            {
                throw new ArgumentException(Resources.ExcDataConChangeUserInvalidCredObj, "credentialsObject");
            }
            if (!credentialsObject.GetData<bool>(DataContext.Schema.MemberSchema.HasLoginData))
            {
                throw new InvalidOperationException(Resources.ExcDataConMemberMustBeAbleToLogIn);
            }
            return credentialsObject.BackEndId;
        }
    }
}
