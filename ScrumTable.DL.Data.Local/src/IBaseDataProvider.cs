/*
 * Read-only access to the three work item types; Members is not part of this contract.
 */
using System.Collections.Generic;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Local {
	public interface IBaseDataProvider {

		IEnumerable<CacheWorkItemType> WorkItemTypes {
			get;
		}

		CacheWorkItemType TaskType {
			get;
		}

		CacheWorkItemType BugType {
			get;
		}

		CacheWorkItemType UserStoryType {
			get;
		}
	}
}
