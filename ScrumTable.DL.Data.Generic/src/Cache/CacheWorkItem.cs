/*
 * Holds a work item's field values in the tracked value store, under the back-end names its type
 * gives the fields, falling back to fixed default names when the type lacks a field. The
 * constructor loads all given values untracked, then builds the parent link, child link and
 * attachment lists and relays their events as the work item's own events. Edits go through
 * TrackValueChange, and cloning, dirty checks, dirty-flag removal and merging after a save extend
 * the base behaviour to the three lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A user story, task or bug: its values by the names the data source gives its fields, its
    /// iteration, its links to parent and child work items, and its attachments.
    /// </summary>
    public class CacheWorkItem : CacheElementBase
    {
        private readonly IList<CacheWorkItemRevision> _revisions;

        internal CacheWorkItem(string uniqueId, CacheWorkItemType type, int id, string name, int revision, int iterationId, string state, string description,
            string assignedMember, IDictionary<string, object> values, IEnumerable<CacheWorkItemLink> parentLinks, IEnumerable<CacheWorkItemLink> childLinks,
            IEnumerable<CacheAttachment> attachments, IEnumerable<CacheWorkItemRevision> revisions)
            : base(uniqueId, id, name ?? string.Empty, revision, -1, GetFieldName(type.NameField, CacheWorkItemType.NameFieldName))
        {
            PreCondition.AssertNotNull(type, "type");

            Type = type;
            // A null sequence gives an empty list; ToList gives the work item its own list, so a
            // clone built from _revisions does not share the list object.
            _revisions = (revisions ?? new CacheWorkItemRevision[0]).ToList();
            // Loads the free-form values first, because the name, iteration, state and description
            // set below overwrite any entry under the same key. If values holds the state field's
            // back-end name, for example, the state argument wins.
            foreach (KeyValuePair<string, object> value in values ?? new Dictionary<string, object>())
            {
                Values.SetTrackedValue(value.Key, null, value.Value);
            }
            Values.SetTrackedValue(NameKey, null, name ?? string.Empty);
            Values.SetTrackedValue(CacheWorkItemType.IterationIdFieldName, -1, iterationId);
            Values.SetTrackedValue(StateKey, null, state);
            Values.SetTrackedValue(DescriptionKey, null, description);
            // An empty assignee is not stored, so a member value that came in through values stays
            // as it was.
            if (!string.IsNullOrEmpty(assignedMember))
            {
                Values.SetTrackedValue(MemberIdKey, null, assignedMember);
            }

            // Links are matched by Equals and attachments by unique id when the lists compare
            // entries.
            ParentLinks = new CacheElementList<CacheWorkItemLink>(parentLinks, this, CacheElementCompareMethod.Equals);
            ChildLinks = new CacheElementList<CacheWorkItemLink>(childLinks, this, CacheElementCompareMethod.Equals);
            Attachments = new CacheElementList<CacheAttachment>(attachments, this, CacheElementCompareMethod.UniqueId);
            // Each list event is re-raised with this work item as sender, and link events also
            // carry which collection they came from.
            ParentLinks.IntegrityInvalidate += (sender, e) => OnLinksIntegrityInvalidate(ParentLinksIntegrityInvalidate, CacheWorkItemLinkCollection.Parent, e);
            ChildLinks.IntegrityInvalidate += (sender, e) => OnLinksIntegrityInvalidate(ChildLinksIntegrityInvalidate, CacheWorkItemLinkCollection.Child, e);
            Attachments.Change += (sender, e) => { if (AttachmentsChange != null) { AttachmentsChange(this, new CacheWorkItemAttachmentChangedEventArgs { InnerEvent = e }); } };
        }

        internal event EventHandler<CacheWorkItemLinkChangedEventArgs> ParentLinksIntegrityInvalidate;

        internal event EventHandler<CacheWorkItemLinkChangedEventArgs> ChildLinksIntegrityInvalidate;

        internal event EventHandler IterationPathIntegrityInvalidate;

        internal event EventHandler<CacheWorkItemAttachmentChangedEventArgs> AttachmentsChange;

        public CacheWorkItemType Type { get; private set; }

        /// <summary>
        /// The settings of the work item changed since it was loaded; the cache keeps no
        /// per-item settings, so there are none.
        /// </summary>
        public IDictionary<string, ICollection<object>> ChangedSettings
        {
            // A new empty dictionary is returned on each read, so adding to it changes nothing.
            get { return new Dictionary<string, ICollection<object>>(); }
        }

        public IEnumerable<CacheWorkItemRevision> Revisions
        {
            get { return _revisions; }
        }

        /// <summary>
        /// A value by the name the data source gives its field.
        /// </summary>
        public object this[string fieldName]
        {
            // A missing or null field name reads as null.
            get { return Values.TryGetTrackedValue<object>(fieldName); }
            set { TrackValueChange(fieldName, value); }
        }

        public string State
        {
            // A stored value that is not a string reads as null.
            get { return this[StateKey] as string; }
            set { this[StateKey] = value; }
        }

        public string Description
        {
            get { return this[DescriptionKey] as string; }
            set { this[DescriptionKey] = value; }
        }

        /// <summary>
        /// The reference name of the member the work item is assigned to.
        /// </summary>
        public string AssignedMember
        {
            get { return this[MemberIdKey] as string; }
            set { this[MemberIdKey] = value; }
        }

        /// <summary>
        /// The id chain (project, member) of the member the work item is assigned to, or null.
        /// </summary>
        public ValueChain<string> AssignedToMemberChain
        {
            get
            {
                string memberName = AssignedMember;
                // Finds the member by reference name and returns the chain of project unique id
                // and member unique id. The result is null without a project, without an assignee
                // or when no member matches.
                CacheMember member = (Project == null || string.IsNullOrEmpty(memberName)) ? null : Project.Members.TryGetBy(m => m.ReferenceName == memberName);
                return (member == null) ? null : new ValueChain<string>(Project.UniqueId, member.UniqueId);
            }
            set
            {
                // The member is looked up by the chain's top id. When none is found, the
                // assignment is cleared by setting AssignedMember to null.
                CacheMember member = (Project == null || ValueChain<string>.IsNullOrEmpty(value)) ? null : Project.Members.TryGetById(value.Top);
                AssignedMember = (member == null) ? null : member.ReferenceName;
            }
        }

        public int IterationId
        {
            // The constructor always stores this value, with -1 where the item has no iteration.
            get { return Values.TryGetTrackedValue<int>(CacheWorkItemType.IterationIdFieldName); }
        }

        /// <summary>
        /// The iteration the work item is planned for; null for the product backlog.
        /// </summary>
        public CacheIteration Iteration
        {
            // With IterationId -1 no iteration is expected to match, which gives null for the
            // backlog.
            get { return (Project == null) ? null : Project.Iterations.TryGetById(IterationId); }
            set
            {
                // Setting null stores -1. Returning when the id is unchanged keeps the value from
                // being tracked and the integrity event from firing when nothing changed.
                int newId = (value == null) ? -1 : value.Id;
                if (newId == IterationId)
                {
                    return;
                }
                TrackValueChange(CacheWorkItemType.IterationIdFieldName, newId);
                if (IterationPathIntegrityInvalidate != null)
                {
                    IterationPathIntegrityInvalidate(this, EventArgs.Empty);
                }
            }
        }

        public CacheElementList<CacheWorkItemLink> ParentLinks { get; private set; }

        public CacheElementList<CacheWorkItemLink> ChildLinks { get; private set; }

        /// <summary>
        /// The link to the parent work item, if it has one.
        /// </summary>
        public CacheWorkItemLink ParentLink
        {
            get { return ParentLinks.FirstAvailable(); }
        }

        public CacheElementList<CacheAttachment> Attachments { get; private set; }

        public override bool IsDirty
        {
            // The item counts as changed if its own values changed or any of its three lists did.
            get { return CurrentIsDirty || ParentLinks.IsDirty || ChildLinks.IsDirty || Attachments.IsDirty; }
        }

        public override void RemoveDirtyFlag()
        {
            // Clears the base values' flags first, then each list's own entry states and elements.
            base.RemoveDirtyFlag();
            ParentLinks.RemoveDirtyFlag();
            ChildLinks.RemoveDirtyFlag();
            Attachments.RemoveDirtyFlag();
        }

        public override void CloneIdentities(CacheIdentityStore target)
        {
            base.CloneIdentities(target);
            Attachments.CloneIdentities(target);
        }

        protected override CacheElementBase CreateCloneInstance()
        {
            // Values, assignee, links and attachments are passed as null here. The three lists are
            // filled right after from this item's lists, and the type object is shared, not
            // cloned.
            CacheWorkItem clone = new CacheWorkItem(UniqueId, Type, Id, Name, Revision, IterationId, State, Description, null, null, null, null, null, _revisions);
            clone.ParentLinks.ImportValues(ParentLinks);
            clone.ChildLinks.ImportValues(ChildLinks);
            clone.Attachments.ImportValues(Attachments);
            return clone;
        }

        /// <summary>
        /// Each merge outcome first runs the base merge of the values, then merges the three lists
        /// with the same save feedback. The cast throws InvalidCastException if the merged copy is
        /// not a CacheWorkItem.
        /// </summary>
        protected override void OnMergeChangeSaved(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            base.OnMergeChangeSaved(toMerge, saveProgressFeedback);
            MergeLists((CacheWorkItem)toMerge, saveProgressFeedback);
        }

        protected override void OnMergeChangeInvalidateData(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            base.OnMergeChangeInvalidateData(toMerge, saveProgressFeedback);
            MergeLists((CacheWorkItem)toMerge, saveProgressFeedback);
        }

        protected override void OnMergeChangeError(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            base.OnMergeChangeError(toMerge, saveProgressFeedback);
            MergeLists((CacheWorkItem)toMerge, saveProgressFeedback);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            // Attachments are disposed after the base release, since the list owns them.
            Attachments.ForEach(attachment => attachment.Dispose());
        }

        private string NameKey
        {
            // These keys use the back-end name of the type's field, or the fixed default name when
            // the type defines no such field.
            get { return GetFieldName(Type.NameField, CacheWorkItemType.NameFieldName); }
        }

        private string StateKey
        {
            get { return GetFieldName(Type.StateField, CacheWorkItemType.StateFieldName); }
        }

        private string DescriptionKey
        {
            get { return GetFieldName(Type.DescriptionField, CacheWorkItemType.DescriptionFieldName); }
        }

        private string MemberIdKey
        {
            get { return GetFieldName(Type.MemberIdField, CacheWorkItemType.MemberIdFieldName); }
        }

        private static string GetFieldName(CacheFieldDefinition field, string defaultName)
        {
            return (field == null) ? defaultName : field.BackEndId;
        }

        private void MergeLists(CacheWorkItem toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ParentLinks.MergeChanges(toMerge.ParentLinks, saveProgressFeedback);
            ChildLinks.MergeChanges(toMerge.ChildLinks, saveProgressFeedback);
            Attachments.MergeChanges(toMerge.Attachments, saveProgressFeedback);
        }

        private void OnLinksIntegrityInvalidate(EventHandler<CacheWorkItemLinkChangedEventArgs> handler, CacheWorkItemLinkCollection collection, CacheElementListChangedEventArgs<CacheWorkItemLink> e)
        {
            if (handler != null)
            {
                // Wraps the list event with its collection and this work item as sender, raised
                // only when someone subscribed.
                handler(this, new CacheWorkItemLinkChangedEventArgs { InnerEvent = e, Collection = collection });
            }
        }
    }
}
