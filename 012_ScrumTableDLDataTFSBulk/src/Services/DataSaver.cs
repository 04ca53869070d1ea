/*
 * Saver that supports only asynchronous saving: UseAsync always reports true, the synchronous
 * SyncChanges throws NotSupportedException, and SyncChangesAsync hands the changes to a
 * DataSaveProcess.
 */
using System;

using ScrumTable.DL.Data.TFS.Services;

using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class DataSaver : IDataSaver
    {
        #region Properties

        public bool UseAsync
        {
            get { return true; }
        }

        #endregion
        
        #region Constructors

        internal DataSaver()
        {
        }

        #endregion

        #region IDataSaver Members

        public void SyncChanges(GenericDataContextBase dataContext, CacheDataChanges changes)
        {
            throw new NotSupportedException();
        }

        public void SyncChangesAsync(AsyncDataContextInfo dataContext, CacheDataChanges changes)
        {
            // The connection moniker must be a valid absolute URI string; otherwise the Uri
            // constructor throws before any change is saved.
            DataSaveProcess dataSaveProcess = new DataSaveProcess(dataContext.ConnectionManager, new Uri(dataContext.ConnectionMoniker), changes);
            dataSaveProcess.SyncChanges();
        }

        #endregion
    }
}
