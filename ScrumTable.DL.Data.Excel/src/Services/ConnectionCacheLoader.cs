/*
 * Builds a fresh CacheContext for one project moniker, then hands the result to a callback. The
 * DataProvider loads the projects, the context imports them, and the provider is then attached to
 * the context. LoadData either runs this work through an AsyncCall or runs it on the calling
 * thread. In both cases the outcome arrives as a DataResult. The loader keeps only the read-only
 * inputs it was given at construction.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.Excel.Cache;

namespace ScrumTable.DL.Data.Excel.Services
{
    internal class ConnectionCacheLoader
    {
        #region Private Fields

        private readonly AsyncCallback _callback;
        private readonly ConnectionInformationManager _connectionCtx;
        private readonly string _moniker;
        private readonly bool _loadAsync;
        private readonly ScrumTableV1Schema _schema;

        #endregion Private Fields

        #region Internal Methods

        /// <summary>
        /// All four reference arguments are checked up front, and moniker must also be non-empty,
        /// so a bad call fails here rather than later inside the load.
        /// </summary>
        internal ConnectionCacheLoader(ConnectionInformationManager connectionCtx, string moniker, ScrumTableV1Schema schema, AsyncCallback callback, bool loadAsync)
        {
            PreCondition.AssertNotNullOrEmpty(moniker, "moniker");
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");
            PreCondition.AssertNotNull(callback, "callback");
            PreCondition.AssertNotNull(schema, "schema");

            _loadAsync = loadAsync;
            _moniker = moniker;
            _connectionCtx = connectionCtx;
            _callback = callback;
            _schema = schema;
        }

        public void LoadData()
        {
            // When loadAsync is false, the callback runs on the caller's thread before LoadData
            // returns.
            if (_loadAsync)
            {
                var asyncCall
                    = new AsyncCall<AsyncCallback>(LoadDataAsync);
                asyncCall.Execute(_callback);
            }
            else
            {
                LoadDataAsync(_callback);
            }
        }

        #endregion Internal Methods

        #region Pirvate Methods

        private void LoadDataAsync(AsyncCallback callback)
        {
            try
            {
                var ctx = new CacheContext(_schema);
                var provider = new DataProvider(ctx, _connectionCtx);

                provider.LoadProjects(_moniker);
                ctx.Import(provider.Projects);

                // The provider is attached only after the import succeeds.
                CacheContextUtil.SetDataProvider(ctx, provider);
                callback(new DataResult<CacheContext>(ctx));
            }
            catch (Exception exc)
            {
                // On any failure the callback receives a null context together with the exception,
                // instead of the error propagating to the caller.
                callback(new DataResult<CacheContext>(null, exc));
            }
        }

        #endregion Pirvate Methods
    }
}
