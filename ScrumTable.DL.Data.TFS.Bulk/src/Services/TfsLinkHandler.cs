using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    /// <summary>
    /// Adds and removes the parent and child links of a work item; the driver keeps the story,
    /// task and bug hierarchy in the server's hierarchy links.
    /// </summary>
    internal class TfsLinkHandler
    {
        internal const string ChildLinkTypeName = "System.LinkTypes.Hierarchy-Forward";
        internal const string ParentLinkTypeName = "System.LinkTypes.Hierarchy-Reverse";

        private readonly WorkItem _workItem;

        internal TfsLinkHandler(WorkItem workItem)
        {
            PreCondition.AssertNotNull(workItem, "workItem");
            _workItem = workItem;
        }

        /// <summary>
        /// Whether the store knows the hierarchy links that parent and child links are saved as.
        /// </summary>
        internal static bool LinksAvaiable(WorkItemStore store)
        {
            PreCondition.AssertNotNull(store, "store");
            return store.WorkItemLinkTypes.LinkTypeEnds.Contains(ChildLinkTypeName)
                && store.WorkItemLinkTypes.LinkTypeEnds.Contains(ParentLinkTypeName);
        }

        internal void AddChildLink(int relatedId)
        {
            _workItem.WorkItemLinks.Add(CreateLink(ChildLinkTypeName, relatedId));
        }

        internal void RemoveChildLink(int relatedId)
        {
            _workItem.WorkItemLinks.Remove(CreateLink(ChildLinkTypeName, relatedId));
        }

        internal void AddParentLink(int relatedId)
        {
            _workItem.WorkItemLinks.Add(CreateLink(ParentLinkTypeName, relatedId));
        }

        internal void RemoveParentLink(int relatedId)
        {
            _workItem.WorkItemLinks.Remove(CreateLink(ParentLinkTypeName, relatedId));
        }

        private WorkItemLink CreateLink(string linkTypeName, int relatedId)
        {
            return new WorkItemLink(_workItem.Store.WorkItemLinkTypes.LinkTypeEnds[linkTypeName], relatedId);
        }
    }
}
