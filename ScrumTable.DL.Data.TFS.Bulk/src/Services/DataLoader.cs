using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    #region UsingDirectives
    #endregion

    /// <summary>
    /// Class <see cref="DataLoader"/> implements features to load data from Context.
    /// </summary>
    internal class DataLoader : IDataLoader
    {
        #region Constructors

        /// <summary>
        /// Stateless; both loads build a new loader for each call.
        /// </summary>
        internal DataLoader()
        {
        }

        #endregion Constructors

        #region Methods (2)

        /// <summary>
        /// Loads connection data from TFS-Server.
        /// </summary>
        public void LoadConnectionData(GenericDataContextBase dataContext, System.AsyncCallback callback)
        {
            // Load connection data
            new ConnectionCacheLoader(dataContext.Connection.ConnectionManager, new System.Uri(dataContext.Connection.ConnectionMoniker), dataContext.Schema, ((DataContext)dataContext).ConfigurationInternal.PortalConfig.Enabled, ((DataContext)dataContext).ConfigurationInternal.ReportingConfig.Enabled)
                .LoadData(callback);
        }

        /// <summary>
        /// Loads the initial data needed to perform a search.
        /// </summary>
        public void LoadInitialData(GenericDataContextBase dataContext, ValueChain<string> idChain, IDataImportMonitor importMonitor)
        {
            // load initial data (query definitions)
            (new InitialDataCacheLoader(dataContext.Connection.ConnectionManager, new System.Uri(dataContext.Connection.ConnectionMoniker), dataContext.DataCache, importMonitor))
                .LoadData(idChain);
        }

        #endregion Methods
    }
}
