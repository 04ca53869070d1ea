// Stand-in for the work item links of the Team Foundation Server client library: the link types
// the in-memory store knows (parent and child) and the links of a work item. Saving a link also
// gives its target the opposite link, as the server does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemLinkTypeEnd
    {
        internal WorkItemLinkTypeEnd(int id, string immutableName, string name, bool isForwardLink)
        {
            Id = id;
            ImmutableName = immutableName;
            Name = name;
            IsForwardLink = isForwardLink;
        }

        public int Id { get; private set; }

        public string ImmutableName { get; private set; }

        public string Name { get; private set; }

        public bool IsForwardLink { get; private set; }

        public WorkItemLinkTypeEnd OppositeEnd { get; internal set; }
    }

    public class WorkItemLinkTypeEndCollection : IEnumerable
    {
        private readonly IList<WorkItemLinkTypeEnd> _ends;

        internal WorkItemLinkTypeEndCollection(IList<WorkItemLinkTypeEnd> ends) { _ends = ends; }

        public WorkItemLinkTypeEnd this[string name]
        {
            get
            {
                WorkItemLinkTypeEnd end = _ends.FirstOrDefault(e => e.ImmutableName == name || e.Name == name);
                if (end == null) throw new KeyNotFoundException("TF237084: The link type " + name + " does not exist.");
                return end;
            }
        }

        public bool Contains(string name) { return _ends.Any(e => e.ImmutableName == name || e.Name == name); }

        public IEnumerator GetEnumerator() { return _ends.GetEnumerator(); }
    }

    public class WorkItemLinkTypeCollection
    {
        internal WorkItemLinkTypeCollection()
        {
            var forward = new WorkItemLinkTypeEnd(2, "System.LinkTypes.Hierarchy-Forward", "Child", true);
            var reverse = new WorkItemLinkTypeEnd(-2, "System.LinkTypes.Hierarchy-Reverse", "Parent", false);
            forward.OppositeEnd = reverse;
            reverse.OppositeEnd = forward;
            // Only the hierarchy pair exists, so looking up any other end, such as
            // System.LinkTypes.Related, which the client library always provides, throws
            // KeyNotFoundException.
            LinkTypeEnds = new WorkItemLinkTypeEndCollection(new[] { forward, reverse });
        }

        public WorkItemLinkTypeEndCollection LinkTypeEnds { get; private set; }
    }

    public class WorkItemLink
    {
        public WorkItemLink(WorkItemLinkTypeEnd linkTypeEnd, int targetId)
        {
            LinkTypeEnd = linkTypeEnd;
            TargetId = targetId;
        }

        public WorkItemLinkTypeEnd LinkTypeEnd { get; private set; }

        public int TargetId { get; private set; }

        internal bool Matches(WorkItemLink other)
        {
            return other.LinkTypeEnd.Id == LinkTypeEnd.Id && other.TargetId == TargetId;
        }
    }

    public class WorkItemLinkCollection : IEnumerable
    {
        private readonly List<WorkItemLink> _links = new List<WorkItemLink>();

        public int Count { get { return _links.Count; } }

        public WorkItemLink this[int index] { get { return _links[index]; } }

        public void Add(WorkItemLink link)
        {
            if (!Contains(link)) _links.Add(link);
        }

        public bool Contains(WorkItemLink link) { return _links.Any(l => l.Matches(link)); }

        public void Remove(WorkItemLink link) { _links.RemoveAll(l => l.Matches(link)); }

        public IEnumerator GetEnumerator() { return _links.GetEnumerator(); }

        internal IList<WorkItemLink> ToList() { return _links.ToList(); }
    }
}
