/*
 * Adapts the generic loader interface to this driver by running each load synchronously through
 * its own loader object.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.Local.Services {
	
	internal class DataLoader : IDataLoader {
		
		internal DataLoader() {
			// EMPTY
		}
		
		public void LoadConnectionData(GenericDataContextBase dataContext, AsyncCallback callback) {
			// The context is cast to the local DataContext, so any other context type throws here;
			// the callback runs before this call returns.
			new ConnectionCacheLoader((DataContext)dataContext,callback).LoadData();
		}

		public void LoadInitialData(GenericDataContextBase dataContext, ValueChain<string> idChain, IDataImportMonitor importMonitor) {
			new InitialDataCacheLoader((DataContext)dataContext,idChain,importMonitor).LoadData();
		}
	}
	
}
