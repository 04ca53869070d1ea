/*
 * Exposes the attachments of cached work items as data objects and passes cache attachment changes
 * on as data access change events. Each read enters a data access section for the given parent id
 * chain and uses the section's current project to find the work item for that chain. Each cached
 * attachment it finds is wrapped in a new AttachmentDataObject. The parameterless GetAll finds
 * every cached work item that has attachments and calls the chain-based GetAll for each.
 * OnInitialized subscribes to the current project's attachment changes, so the cache must already
 * have a current project; OnDisconnected removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    internal class AttachmentDataAccessObject : DataAccessObjectBase
    {
        internal AttachmentDataAccessObject(GenericDataContextBase context) : base(context) { }

        /// <summary>
        /// Returns null when the section has no current project; otherwise the project creates the
        /// attachment under the given chain and the result is wrapped.
        /// </summary>
        public override IDataObject Insert(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                return section.CurrentProject == null ? null : InitAttachmentObject(section.CurrentProject.CreateAttachment(parentIdChain));
            }
        }

        public override void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain)
        {
        }

        public override ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // With no current project the result is an empty array, not null, so callers can
                // always iterate it.
                if (section.CurrentProject == null) return new IDataObject[0];

                // A chain that does not lead to a work item falls through to the empty array
                // returned after the section closes.
                CacheWorkItem workItem = section.CurrentProject.TryGetWorkItem(parentIdChain);
                if (workItem != null) return workItem.Attachments.Convert<IDataObject, CacheAttachment>(InitAttachmentObject);
            }
            return new IDataObject[0];
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            IDictionary<ValueChain<string>, ICollection<IDataObject>> attachmentMap = new Dictionary<ValueChain<string>, ICollection<IDataObject>>();
            using (DataAccessSection section = EnterDataAccessSection())
            {
                // Pairs each cached project with its work item buckets and keeps only the buckets
                // whose work item has at least one attachment. Each bucket's key is the id chain
                // used for that work item below.
                IEnumerable<KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>>> workItemMap = 
                    section.Connection.DataCache.Projects
                        .SelectMany(project => project.WorkItems.Buckets, (project, workItemPair) => new {project, workItemPair})
                        .Where(e => e.workItemPair.Value.Element.Attachments.Count > 0)
                        .Select(e => e.workItemPair);

                // ToList runs the query once, while the outer section is still open. Each pass
                // then calls the chain-based GetAll, which enters a section of its own.
                foreach (KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>> workItemPair in workItemMap.ToList())
                {
                    // The indexer is used, so a key that appears twice replaces the earlier entry
                    // instead of throwing.
                    attachmentMap[workItemPair.Key] = GetAll(workItemPair.Key);
                }
            }
            return attachmentMap;
        }

        /// <summary>
        /// Returns null when there is no current project, when no work item matches the chain, or
        /// when that work item has no attachment with the given id.
        /// </summary>
        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                if (section.CurrentProject == null) return null;

                CacheWorkItem workItem = section.CurrentProject.TryGetWorkItem(parentIdChain);
                if (workItem != null)
                {
                    CacheAttachment attachment = workItem.Attachments.TryGetById(id);
                    if (attachment != null) return InitAttachmentObject(attachment);
                }
            }
            return null;
        }

        /// <summary>
        /// Each call makes a new wrapper around the cached attachment, so two lookups of the same
        /// attachment give two separate data objects.
        /// </summary>
        private AttachmentDataObject InitAttachmentObject(CacheAttachment attachment)
        {
            return new AttachmentDataObject(this, attachment);
        }

        #region Overrides of DataAccessObjectBase

        internal override void OnInitialized()
        {
            // Assumes DataCache and its current project are already set; OnDisconnected checks
            // each link for null before it unsubscribes.
            Context.DataCache.CurrentProject.WorkItems.AttachmentChange += OnAttachmentsChange;
        }

        internal override void OnDisconnected()
        {
            if (Context.DataCache != null && Context.DataCache.CurrentProject != null && Context.DataCache.CurrentProject.WorkItems != null)
                Context.DataCache.CurrentProject.WorkItems.AttachmentChange -= OnAttachmentsChange;
        }

        /// <summary>
        /// An Add event carries a newly wrapped attachment, while a Remove event carries only the
        /// attachment's unique id. None is ignored, and any other action throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void OnAttachmentsChange(object sender, CacheElementListChangedEventArgs<CacheAttachment> e)
        {
            switch (e.ChangeAction)
            {
                case CacheElementListChangeAction.Add:
                    OnDataAccessObjectChanged(new DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction.Add, e.ParentChain, InitAttachmentObject(e.Bucket.Element)));
                    break;
                case CacheElementListChangeAction.Remove:
                    OnDataAccessObjectChanged(new DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction.Remove, e.ParentChain, e.Bucket.Element.UniqueId));
                    break;
                case CacheElementListChangeAction.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
