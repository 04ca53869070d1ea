/*
 * Builds a cache loader on each call and hands it the connection manager, a back-end URI parsed
 * from the connection moniker, and either the schema or the data cache. Connection data reports
 * completion through the given callback. Initial data runs asynchronously inside its loader and
 * reports only through the import monitor.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
  internal class DataLoader : IDataLoader
  {
    internal DataLoader() { }

    #region IDataLoader members

    public void LoadConnectionData(GenericDataContextBase dataContext, AsyncCallback callback)
    {
      ConnectionCacheLoader loader;

      // The casts expect the context to be this assembly's DataContext, since portal and reporting
      // enablement come from its internal configuration; any other GenericDataContextBase throws
      // InvalidCastException.
      loader = new ConnectionCacheLoader(
        dataContext.Connection.ConnectionManager,
        new Uri(dataContext.Connection.ConnectionMoniker),
        dataContext.Schema,
        ((DataContext)dataContext).ConfigurationInternal.PortalConfig.Enabled,
        ((DataContext)dataContext).ConfigurationInternal.ReportingConfig.Enabled);
      loader.LoadData(callback);
    }

    public void LoadInitialData(GenericDataContextBase dataContext, ValueChain<string> idChain, IDataImportMonitor importMonitor)
    {
      Uri backEndUri;
      InitialDataCacheLoader loader;

      backEndUri = new Uri(dataContext.Connection.ConnectionMoniker);

      loader = new InitialDataCacheLoader(dataContext.Connection.ConnectionManager, backEndUri, dataContext.DataCache, importMonitor);
      loader.LoadData(idChain);
    }

    #endregion
  }
}
