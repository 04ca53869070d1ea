using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// Finds the work items of a project by unique id, by back-end id and by their place in the
    /// project's tree: project, iteration (if planned), parent work item (if linked), work item.
    /// </summary>
    internal class CacheWorkItemStoreIndex : IEnumerable<CacheWorkItem>
    {
        private readonly CacheProject _project;
        private readonly Dictionary<string, CacheElementListEntryBucket<CacheWorkItem>> _buckets = new Dictionary<string, CacheElementListEntryBucket<CacheWorkItem>>();
        private readonly Dictionary<string, ValueChain<string>> _chains = new Dictionary<string, ValueChain<string>>();

        internal CacheWorkItemStoreIndex(CacheProject project)
        {
            PreCondition.AssertNotNull(project, "project");
            _project = project;
        }

        internal IEnumerable<KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>>> HierarchicalBuckets
        {
            get { return _chains.Select(pair => new KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>>(pair.Value, _buckets[pair.Key])).ToList(); }
        }

        internal CacheElementListEntryBucket<CacheWorkItem> this[string uniqueId]
        {
            get { return _buckets[uniqueId]; }
        }

        internal CacheElementListEntryBucket<CacheWorkItem> this[int id]
        {
            get { return _buckets.Values.First(bucket => bucket.Element.Id == id); }
        }

        internal bool Contains(string uniqueId)
        {
            return uniqueId != null && _buckets.ContainsKey(uniqueId);
        }

        internal bool Contains(int id)
        {
            return _buckets.Values.Any(bucket => bucket.Element.Id == id);
        }

        /// <summary>
        /// The work items right below the given chain that match the filter.
        /// </summary>
        internal IEnumerable<CacheWorkItem> TryGetByChain(ValueChain<string> parentChain, Predicate<CacheWorkItem> filter)
        {
            return _chains.Where(pair => pair.Value.ParentChain == parentChain)
                          .Select(pair => _buckets[pair.Key].Element)
                          .Where(workItem => filter(workItem));
        }

        internal CacheWorkItem TryGetByChain(ValueChain<string> parentChain, string childId)
        {
            ValueChain<string> chain;
            return (_chains.TryGetValue(childId, out chain) && chain.ParentChain == parentChain) ? _buckets[childId].Element : null;
        }

        internal CacheWorkItem TryGetById(int id)
        {
            return Contains(id) ? this[id].Element : null;
        }

        internal ValueChain<string> TryGetChainById(int id)
        {
            return Contains(id) ? TryGetChainById(this[id].Element.UniqueId) : null;
        }

        internal ValueChain<string> TryGetChainById(string uniqueId)
        {
            ValueChain<string> chain;
            return _chains.TryGetValue(uniqueId, out chain) ? chain : null;
        }

        /// <summary>
        /// Adds a work item below the given chain.
        /// </summary>
        internal void RegisterInCacheTree(ValueChain<string> parentChain, CacheElementListEntryBucket<CacheWorkItem> bucket)
        {
            RegisterInCacheIndex(bucket);
            _chains[bucket.Element.UniqueId] = new ValueChain<string>(parentChain, bucket.Element.UniqueId);
        }

        /// <summary>
        /// Adds a loaded work item below its parent in the pool of loaded work items; returns the
        /// chain it was put below.
        /// </summary>
        internal ValueChain<string> RegisterInCacheTree(Func<int, bool> containsInPool, Func<int, CacheWorkItem> getFromPool, CacheElementListEntryBucket<CacheWorkItem> bucket)
        {
            RegisterInCacheIndex(bucket);
            ValueChain<string> chain = ComputeChain(bucket.Element, workItem =>
                {
                    CacheWorkItemLink parentLink = workItem.ParentLink;
                    return (parentLink != null && containsInPool(parentLink.RelatedId)) ? getFromPool(parentLink.RelatedId) : null;
                });
            _chains[bucket.Element.UniqueId] = chain;
            return chain.ParentChain;
        }

        /// <summary>
        /// Adds a work item below its linked parent; returns the chain it was put below.
        /// </summary>
        internal ValueChain<string> RegisterInCacheTree(CacheElementListEntryBucket<CacheWorkItem> bucket)
        {
            RegisterInCacheIndex(bucket);
            ValueChain<string> chain = ComputeChain(bucket.Element, TryGetIndexedParent);
            _chains[bucket.Element.UniqueId] = chain;
            return chain.ParentChain;
        }

        internal void RegisterInCacheIndex(CacheElementListEntryBucket<CacheWorkItem> bucket)
        {
            PreCondition.AssertNotNull(bucket, "bucket");
            _buckets[bucket.Element.UniqueId] = bucket;
        }

        /// <summary>
        /// Back-end ids are looked up in the work items themselves, so a new id needs no update.
        /// </summary>
        internal void UpdateId(int lastId, int newId, string uniqueId)
        {
        }

        /// <summary>
        /// Moves a work item (and the work items below it) to the place its iteration and links
        /// give it, between the two given actions.
        /// </summary>
        internal void UpdateHierarchyMove(string uniqueId, Action beforeMove, Action afterMove)
        {
            if (beforeMove != null) { beforeMove(); }
            UpdateHierarchy();
            if (afterMove != null) { afterMove(); }
        }

        internal void UpdateHierarchyAdd(string uniqueId)
        {
            UpdateHierarchy();
        }

        internal void UpdateHierarchyRemove(string uniqueId)
        {
            UpdateHierarchy();
        }

        public IEnumerator<CacheWorkItem> GetEnumerator()
        {
            return _buckets.Values.Select(bucket => bucket.Element).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void UpdateHierarchy()
        {
            foreach (string uniqueId in _chains.Keys.ToList())
            {
                _chains[uniqueId] = ComputeChain(_buckets[uniqueId].Element, TryGetIndexedParent);
            }
        }

        private CacheWorkItem TryGetIndexedParent(CacheWorkItem workItem)
        {
            CacheWorkItemLink parentLink = workItem.ParentLinks.FirstOrDefault(link => Contains(link.RelatedUnqiueId));
            return (parentLink == null) ? null : _buckets[parentLink.RelatedUnqiueId].Element;
        }

        private ValueChain<string> ComputeChain(CacheWorkItem workItem, Func<CacheWorkItem, CacheWorkItem> getParent)
        {
            List<CacheWorkItem> path = new List<CacheWorkItem> { workItem };
            for (CacheWorkItem parent = getParent(workItem); parent != null && !path.Contains(parent); parent = getParent(parent))
            {
                path.Insert(0, parent);
            }

            List<string> chain = new List<string> { _project.UniqueId };
            CacheIteration iteration = _project.Iterations.TryGetById(path[0].IterationId);
            if (iteration != null)
            {
                chain.Add(iteration.UniqueId);
            }
            chain.AddRange(path.Select(element => element.UniqueId));
            return new ValueChain<string>(chain);
        }
    }
}
