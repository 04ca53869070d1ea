/*
 * Builds a fresh cache for a data context and reports it through a callback.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Local.Services {

	internal class ConnectionCacheLoader {

		private readonly DataContext _context;
		private readonly AsyncCallback _callback;

		internal ConnectionCacheLoader(DataContext context, AsyncCallback callback) {
			PreCondition.AssertNotNull(context,"context");
			PreCondition.AssertNotNull(callback,"callback");

			_context = context;
			_callback = callback;
		}

        /// <summary>
        /// Creates the cache from the context's schema, stores a new DataProvider on the context,
        /// loads projects by the connection moniker and imports them. Any exception is caught and
        /// passed on with a null cache, so the callback runs exactly once either way.
        /// </summary>
        public void LoadData() {
			CacheContext sc;
			Exception error = null;
			try {
				sc = new CacheContext(_context.Schema);
				_context.DataProvider = new DataProvider(_context.ConfigurationInternal,sc,_context.Connection.ConnectionManager);
				_context.DataProvider.LoadProjects(_context.Connection.ConnectionMoniker);
				sc.Import(_context.DataProvider.Projects);
			}
			catch(Exception ex) {
				sc	 = null;
				error = ex;
			}
		    _callback(new DataResult<CacheContext>(sc,error));
        }
    }
}
