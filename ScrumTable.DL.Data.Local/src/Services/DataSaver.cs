/*
 * Saves changes synchronously only: UseAsync reports false and the asynchronous entry point throws
 * NotSupportedException.
 */
using System;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;

namespace ScrumTable.DL.Data.Local.Services {
	internal class DataSaver : IDataSaver {

		public bool UseAsync {
			get {
				return false;
			}
		}

		internal DataSaver() {
			// EMPTY
		}

		public void SyncChanges(GenericDataContextBase dataContext, CacheDataChanges changes) {
			// Each sync uses a new DataSaveProcess for the given context and changes.
			new DataSaveProcess(dataContext,changes).SyncChanges();
		}

		public void SyncChangesAsync(AsyncDataContextInfo dataContext, CacheDataChanges changes) {
			throw new NotSupportedException();
		}
	}
}
