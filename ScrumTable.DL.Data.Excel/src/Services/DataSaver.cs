using System;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.Excel.Services
{
    /// <summary>
    /// Writes the changes into the workbook, which it opens anew for each save, away from the
    /// cache (UseAsync).
    /// </summary>
    internal class DataSaver : IDataSaver
    {
        public bool UseAsync
        {
            get { return true; }
        }

        public void SyncChanges(GenericDataContextBase dataContext, CacheDataChanges changes)
        {
            throw new NotSupportedException();
        }

        public void SyncChangesAsync(AsyncDataContextInfo dataContext, CacheDataChanges changes)
        {
            new DataSaveProcess(dataContext, changes).SyncChanges();
        }
    }
}
