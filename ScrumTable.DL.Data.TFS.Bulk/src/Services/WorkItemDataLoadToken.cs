/*
 * Load token for a work item. It is referenced by its integer id and carries its cache work item
 * type alongside the result of type T.
 */
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class WorkItemDataLoadToken<T> : ElementDataLoadToken<int, T>
    {
        #region Fields and Properties

        internal CacheWorkItemType Type { get; private set; }

        #endregion

        #region Construction and Destruction

        internal WorkItemDataLoadToken(int workItemId, CacheWorkItemType type) : base(workItemId)
        {
            Type = type;
        }

        #endregion
    }
}
