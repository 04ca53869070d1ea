/*
 * Implements the Excel driver's loading steps. Connection data goes to a ConnectionCacheLoader,
 * which reports through the callback. The project's initial data is loaded by the cache's data
 * provider inside a sub-progress of the import monitor.
 */
using System;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Excel.Cache;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.Excel.Services
{
    /// <summary>
    /// Loads the workbook the connection names: its project on connecting, the work items of the
    /// project when it is chosen.
    /// </summary>
    internal class DataLoader : IDataLoader
    {
        /// <summary>
        /// The same name opens and closes the sub-progress, so both calls must use this constant.
        /// </summary>
        private const string ProjectLoadPart = "Project";

        public void LoadConnectionData(GenericDataContextBase dataContext, AsyncCallback callback)
        {
            new ConnectionCacheLoader(dataContext.Connection.ConnectionManager, dataContext.Connection.ConnectionMoniker, dataContext.Schema, callback, false).LoadData();
        }

        public void LoadInitialData(GenericDataContextBase dataContext, ValueChain<string> idChain, IDataImportMonitor importMonitor)
        {
            Exception error = null;
            importMonitor.StartSubProgress(ProjectLoadPart);
            try
            {
                dataContext.DataCache.GetDataProvider().LoadProjectData(idChain);
            }
            catch (Exception e)
            {
                // The exception is not rethrown; it is passed to EndSubProgress, so the
                // sub-progress is closed on failure too and the monitor receives the error.
                error = e;
            }
            importMonitor.EndSubProgress(ProjectLoadPart, error);
        }
    }
}
