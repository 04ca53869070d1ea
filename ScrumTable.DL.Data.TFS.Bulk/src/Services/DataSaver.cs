/*
 * Saves cache changes for the bulk driver asynchronously only. UseAsync is always true, and the
 * synchronous path throws NotSupportedException. The asynchronous path builds a DataSaveProcess
 * from the connection manager, the moniker parsed as a Uri and the changes, then runs its
 * SyncChanges.
 */
using System;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class DataSaver : IDataSaver
    {
        #region Fields and Properties

        public bool UseAsync
        {
            get { return true; }
        }

        #endregion

        #region Construction and Destruction

        internal DataSaver()
        {
        }

        #endregion

        #region IDataSaver Members

        public void SyncChanges(GenericDataContextBase dataContext, CacheDataChanges changes)
        {
            // Bulk Driver never needs synchronous data synchronization
            throw new NotSupportedException();
        }

        public void SyncChangesAsync(AsyncDataContextInfo dataContext, CacheDataChanges changes)
        {
            // new Uri throws UriFormatException if the moniker is not a valid URI string.
            DataSaveProcess saveProcess = new DataSaveProcess(dataContext.ConnectionManager, new Uri(dataContext.ConnectionMoniker), changes);
            saveProcess.SyncChanges();
        }

        #endregion
    }
}
