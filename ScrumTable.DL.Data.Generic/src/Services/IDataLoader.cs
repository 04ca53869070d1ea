using System;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;

namespace ScrumTable.DL.Data.Generic.Services
{
    /// <summary>
    /// Loads a driver's data into the cache: the projects on connecting, then the data of a project.
    /// </summary>
    public interface IDataLoader
    {
        /// <summary>
        /// Loads the projects; the callback gets a DataResult&lt;CacheContext&gt;.
        /// </summary>
        void LoadConnectionData(GenericDataContextBase dataContext, AsyncCallback callback);

        void LoadInitialData(GenericDataContextBase dataContext, ValueChain<string> idChain, IDataImportMonitor importMonitor);
    }
}
