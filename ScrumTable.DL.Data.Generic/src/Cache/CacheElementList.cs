/*
 * Keeps an ordered, UniqueId-indexed collection of cache elements and merges save results back
 * into it. Each element is wrapped in a bucket that tracks its current and original entry state.
 * Every physical insert goes through AddItem and every physical delete through RemoveItem, which
 * keep _sortedList and _indexedList in step and set each element's Parent. Removing an element
 * that was originally Unmodified only marks its bucket Removed. Enumeration, Count and the
 * predicate, name and integer-id searches skip such buckets, and RemoveDirtyFlag or
 * ExtractChangedBuckets later drop them for good. After a save, the MergeChanges overloads route
 * each returned bucket by its save state to an import path that updates an existing bucket or adds
 * a new one, and list edits raise Change and, when asked, IntegrityInvalidate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.DL.Data.Generic.Properties;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public partial class CacheElementList<T> : ICacheElementList<T>
        where T : class, ICacheElement
    {
        #region Variables

        /// <summary>
        /// Owner assigned as Parent to every element stored through AddItem. Add also compares its
        /// OwnerContext, rejecting a new element whose non-null OwnerContext equals it.
        /// </summary>
        private readonly ICacheElement _parent;
        /// <summary>
        /// Flags tested bitwise in TryRetrieveReferencedBucket: the Id and Equals bits enable the
        /// fallback lookups after the UniqueId lookup fails.
        /// </summary>
        private readonly CacheElementCompareMethod _compareMethod;

        /// <summary>
        /// Handlers of IntegrityInvalidate; raised only when a caller passes fireEvent true to
        /// OnIntegrityInvalidate.
        /// </summary>
        private readonly FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<T>>> _integrityInvalidateEvents = new FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<T>>>();
        /// <summary>
        /// Handlers of Change; raised for every change reported through OnIntegrityInvalidate,
        /// whether or not IntegrityInvalidate fires.
        /// </summary>
        private readonly FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<T>>> _changeEvents = new FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<T>>>();

        /// <summary>
        /// Buckets in insertion order, including those marked Removed; enumeration order and
        /// indexes come from here.
        /// </summary>
        private readonly IList<CacheElementListEntryBucket<T>> _sortedList = new List<CacheElementListEntryBucket<T>>();

        /// <summary>
        /// The same buckets keyed by element UniqueId, also including Removed ones, so lookups by
        /// string id still find soft-removed elements.
        /// </summary>
        private readonly IDictionary<string, CacheElementListEntryBucket<T>> _indexedList = new Dictionary<string, CacheElementListEntryBucket<T>>();

        #endregion

        #region Properties
        /// <summary>
        /// True when any bucket, including ones marked Removed, reports itself dirty; stops at the
        /// first hit.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                foreach (CacheElementListEntryBucket<T> element in _sortedList)
                {
                    if (element.IsDirty)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Looks up by UniqueId without the Removed filter; an unknown id throws the dictionary's
        /// KeyNotFoundException.
        /// </summary>
        public T this[string uniqueId]
        {
            get { return _indexedList[uniqueId].Element; }
        }

        /// <summary>
        /// Returns the count of elements in this list.
        /// </summary>
        /// <returns>Count of elements.</returns>
        public int Count
        {
            get
            {
                // Skips Removed buckets, so it can be less than the stored bucket count: three
                // buckets with one marked Removed give 2.
                return _sortedList.Where(bucket => bucket.State != CacheElementListEntryState.Removed).Count();
            }
        }

        public IEnumerable<CacheElementListEntryBucket<T>> ChangedBuckets
        {
            // Filtered lazily on each enumeration, so it reflects bucket states at the time it is
            // iterated, not when the property was read.
            get { return _sortedList.Where(bucket => bucket.IsDirty); }
        }
        #endregion

        #region Construction and destruction

        internal CacheElementList(IEnumerable<T> entries, ICacheElement parent, CacheElementCompareMethod compareMethod = CacheElementCompareMethod.UniqueId)
        {
            // Parent is required. Initial entries are stored as Unmodified buckets without raising
            // any event, and a null sequence leaves the list empty.
            PreCondition.AssertNotNull(parent, "parent");

            _compareMethod = compareMethod;
            _parent = parent;
            AddRange(entries);
        }

        #endregion

        #region Methods

        #region ICacheElementList methods

        object ICacheElementList.TryGetById(string uniqueId)
        {
            return TryGetById(uniqueId);
        }

        TChild ICacheElementList.TryGetById<TChild>(string uniqueId)
        {
            // Returns null both for unknown ids and for elements that are not a TChild, because
            // the as-cast yields null.
            return TryGetById(uniqueId) as TChild;
        }

        #endregion

        #region Functions

        #region Cloning and Importing
        /// <summary>
        /// Will create empty entries in the <see cref="CacheIdentityStore"/> specified in <paramref name="target"/>.
        /// Will also iterates recursively over the child elements and calls
        /// their <see cref="CacheElementBase.CloneIdentities"/> methods.
        /// </summary>
        /// <param name="target">Target which should get the new cached items.</param>
        public virtual void CloneIdentities(CacheIdentityStore target)
        {
            // Walks the index, so soft-removed elements also get their identities cloned into
            // target.
            foreach (KeyValuePair<string, CacheElementListEntryBucket<T>> pair in _indexedList)
            {
                T element = pair.Value.Element;
                element.CloneIdentities(target);
            }
        }

        public void ImportValues(CacheElementList<T> toImport)
        {
            // Appends a clone of every bucket in toImport, Removed ones included, with their
            // states; a null argument does nothing.
            if (toImport == null)
                return;

            foreach (CacheElementListEntryBucket<T> bucket in toImport._sortedList)
            {
                AddItem(bucket.Clone());
            }
        }

        #endregion

        #region Search functions

        /// <summary>
        /// Try to get an element by the given compare method.
        /// </summary>
        /// <param name="toCompare">Element to compare with all other elements.</param>
        /// <returns>Found a valid element.</returns>
        public T TryGetBy(Predicate<T> toCompare)
        {
            // Goes through the enumerator, so Removed buckets are never offered to the predicate;
            // returns null when nothing matches.
            return this.Where(element => toCompare(element)).FirstOrDefault();
        }

        /// <summary>
        /// Try to get an element by the given compare method.
        /// </summary>
        /// <param name="toCompare">Element to compare with all other elements.</param>
        /// <param name="index">Will be set to the current index of the found element when there was an element found; otherwise it will be set to -1.</param>
        /// <returns>Found a valid element.</returns>
        public T TryGetByWithIndex(Predicate<T> toCompare, out int index)
        {
            index = -1;
            int currentIndex = -1;
            // The index counts only non-Removed elements: for buckets A, B (Removed), C and a
            // predicate matching C, index is 1.
            foreach (T element in this)
            {
                ++currentIndex;
                if (!toCompare(element))
                    continue;
                index = currentIndex;
                return element;
            }

            return null;
        }

        public T TryGetByName(string name)
        {
            // Uses string equality on Name over non-Removed elements; with duplicate names the
            // earliest inserted wins.
            return this.Where(element => element.Name == name).FirstOrDefault();
        }

        public T TryGetById(int id)
        {
            // Matches the integer Id over non-Removed elements, earliest first.
            return this.Where(element => element.Id == id).FirstOrDefault();
        }

        public T TryGetById(string uniqueId)
        {
            // A null id short-circuits to null instead of reaching the dictionary; unlike the
            // other searches this one also returns elements marked Removed.
            return uniqueId != null && _indexedList.ContainsKey(uniqueId)
                       ? _indexedList[uniqueId].Element
                       : null;
        }

        /// <summary>
        /// Retrieves the index of the element by the given <paramref name="uniqueId"/>.
        /// </summary>
        /// <param name="uniqueId">The unique id of the element to retrieve its index.</param>
        /// <returns>Index or -1 when no element could have been found.</returns>
        public int IndexOf(string uniqueId)
        {
            // Searches every bucket in _sortedList, Removed ones included, so the position counts
            // soft-removed entries before the match.
            return _sortedList.GetIndex(p => p.Element.UniqueId == uniqueId);
        }

        public T TryGetByIdWithIndex(string uniqueId, out int index)
        {
            index = -1;
            // Membership and index both come from the unfiltered structures, so a Removed element
            // is found and its index counts earlier Removed buckets.
            if (Contains(uniqueId))
            {
                index = IndexOf(uniqueId);
                return this[uniqueId];
            }

            return null;
        }

        public bool Contains(T toCompare)
        {
            CacheElementListEntryBucket<T> foundBucket;
            // Uses the same UniqueId, Id and Equals lookup chain as Add and Remove, so a different
            // instance with a matching id counts as contained.
            return TryRetrieveReferencedBucket(out foundBucket, toCompare);
        }

        public bool Contains(string uniqueId)
        {
            // Requires a non-null uniqueId, since Dictionary.ContainsKey throws on null; Removed
            // buckets still count as contained.
            return _indexedList.ContainsKey(uniqueId);
        }

        #region IEnumerable<T> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Lazy iterator over _sortedList; changing the list while a caller is still
            // enumerating makes List<T> throw on the next step.
            foreach (CacheElementListEntryBucket<T> elementPair in _sortedList)
            {
                if (elementPair.State != CacheElementListEntryState.Removed)
                    yield return elementPair.Element;
            }
        }

        #endregion

        #endregion

        public void RemoveDirtyFlag()
        {
            // Removed buckets are collected first and deleted after the loop, because removing
            // from _sortedList while foreach walks it would throw.
            IList<CacheElementListEntryBucket<T>> toRemove = new List<CacheElementListEntryBucket<T>>();
            foreach (CacheElementListEntryBucket<T> bucket in _sortedList)
            {
                if (bucket.State == CacheElementListEntryState.Removed)
                    toRemove.Add(bucket);
                else
                {
                    // Every bucket that stays has the dirty flags cleared on both its element and
                    // the bucket itself.
                    bucket.Element.RemoveDirtyFlag();
                    bucket.RemoveDirtyFlag();
                }
            }

            RemoveItems(toRemove);
        }

        public virtual void MergeChanges(CacheElementList<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            PreCondition.AssertNotNull(toMerge, "toMerge");
            PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");
            // Both lists must be of exactly the same runtime type, not merely compatible ones.
            PreCondition.AssertTrue(toMerge.GetType() == GetType(), Resources.ExcCacheElemBaseInvalidImportType);

            // First pass: each incoming bucket is applied according to saveProgressFeedback.State
            // through MergeBucket, which may update or add buckets here.
            toMerge._sortedList.ForEach(bucket => MergeBucket(bucket, saveProgressFeedback));

            // Second pass walks indexes in reverse because MergeRemoveNonExistingBucket can delete
            // from _sortedList; a forward walk would skip the entry after each deletion.
            _sortedList.ForEachIndexReverse(index => MergeRemoveNonExistingBucket(toMerge, _sortedList[index], saveProgressFeedback));
        }
        #endregion

        #region Manipulation

        /// <summary>
        /// Adds the given element to this collection and invokes the <see cref="IntegrityInvalidate"/> event.
        /// </summary>
        /// <param name="elementToAdd">Element to add.</param>
        public void Add(T elementToAdd)
        {
            // The public overloads always raise IntegrityInvalidate; the internal ones let callers
            // suppress it while Change still fires.
            Add(elementToAdd, true);
        }

        /// <summary>
        /// Removes the specified element from this collection and invokes the <see cref="IntegrityInvalidate"/> event.
        /// </summary>
        /// <param name="elementToRemove">Element to remove.</param>
        public void Remove(T elementToRemove)
        {
            Remove(elementToRemove, true);
        }

        internal void Add(T elementToAdd, bool causesIntegrityInvalidateEvent)
        {
            PreCondition.AssertNotNull(elementToAdd, "elementToAdd");

            CacheElementListEntryBucket<T> foundBucket;
            // A match is accepted only as an undo: the bucket was originally Unmodified and has
            // since been marked otherwise, such as Removed, so re-adding restores it to
            // Unmodified.
            if (TryRetrieveReferencedBucket(out foundBucket, elementToAdd))
            {
                if (foundBucket.OriginalState == CacheElementListEntryState.Unmodified && foundBucket.State != CacheElementListEntryState.Unmodified)
                {
                    foundBucket.State = CacheElementListEntryState.Unmodified;
                }
                else
                {
                    // Any other match, such as a New bucket or an untouched Unmodified one, is
                    // treated as a duplicate.
                    throw new InvalidOperationException(Resources.ExcCacheElemListDuplicateEntry);
                }
            }
            else
            {
                // An element not found here but already owned by the parent's context is also a
                // duplicate; elements with no OwnerContext pass this check.
                if (elementToAdd.OwnerContext != null && _parent.OwnerContext == elementToAdd.OwnerContext)
                    throw new InvalidOperationException(Resources.ExcCacheElemListDuplicateEntry);

                // New entries start with both State and OriginalState New, which makes Remove
                // later delete them outright.
                foundBucket = CreateBucket(elementToAdd, CacheElementListEntryState.New);
                AddItem(foundBucket);
            }

            // Reports Add for both the restore path and the new-entry path.
            OnIntegrityInvalidate(causesIntegrityInvalidateEvent, CacheElementListChangeAction.Add, foundBucket);
        }

        internal void Remove(T elementToRemove, bool causesIntegrityInvalidateEvent)
        {
            PreCondition.AssertNotNull(elementToRemove, "elementToRemove");

            CacheElementListEntryBucket<T> foundBucket;
            if (TryRetrieveReferencedBucket(out foundBucket, elementToRemove))
            {
                // Entries that existed before are only marked Removed so the deletion can be
                // extracted as a change; entries added since are dropped from both structures at
                // once.
                if (foundBucket.OriginalState == CacheElementListEntryState.Unmodified)
                {
                    foundBucket.State = CacheElementListEntryState.Removed;
                }
                else
                {
                    RemoveItem(foundBucket.Element);
                }

                // Nothing is raised when the element is not in the list; the call then does
                // nothing.
                OnIntegrityInvalidate(causesIntegrityInvalidateEvent, CacheElementListChangeAction.Remove, foundBucket);
            }
        }

        internal T FirstAvailable()
        {
            // Returns the earliest non-Removed element, or null when none remain.
            return _sortedList.Where(listEntryBucket => listEntryBucket.State != CacheElementListEntryState.Removed).Select(listEntryBucket => listEntryBucket.Element).FirstOrDefault();
        }

        protected bool TryRetrieveReferencedBucket(out CacheElementListEntryBucket<T> referencedBucketInCache, CacheElementListEntryBucket<T> refBucketToRetrieve)
        {
            referencedBucketInCache = null;
            // Buckets without an element never match; otherwise the lookup uses the bucket's
            // element.
            return refBucketToRetrieve.Element == null ? false : TryRetrieveReferencedBucket(out referencedBucketInCache, refBucketToRetrieve.Element);
        }

        #region protected functions

        protected virtual bool TryRetrieveReferencedBucket(out CacheElementListEntryBucket<T> referencedBucketInCache, T elementToRetrieve)
        {
            referencedBucketInCache = null;

            if (elementToRetrieve == null)
                return false;

            // UniqueId is tried first, whatever compareMethod holds.
            referencedBucketInCache = TryGetBucketByUniqueId(elementToRetrieve.UniqueId);

            if (referencedBucketInCache != null)
                return true;

            // Example: with the Id bit set, an element whose UniqueId is unknown but whose Id
            // equals a stored element's Id resolves to that stored bucket; the Equals scan runs
            // only if both earlier steps found nothing and its bit is set.
            if ((_compareMethod & CacheElementCompareMethod.Id) != 0)
                referencedBucketInCache = TryGetBucketById(elementToRetrieve.Id);

            if (referencedBucketInCache != null)
                return true;

            if ((_compareMethod & CacheElementCompareMethod.Equals) != 0)
                referencedBucketInCache = TryGetBucketByEquals(elementToRetrieve);

            return referencedBucketInCache != null;
        }

        #endregion

        internal void MergeChanges(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            PreCondition.AssertNotNull(changes, "changes");

            // Groups are handled in a fixed order: Error, then Updated, then Saved, then Deleted.
            // Each Where enumerates changes again, so the sequence must support repeated
            // enumeration.
            OnMergeChangesError(changes.Where(change => change.SaveFeedback.State == CacheSavePairState.Error));
            OnMergeChangesInvalidateData(changes.Where(change => change.SaveFeedback.State == CacheSavePairState.Updated));
            OnMergeChangesSaved(changes.Where(change => change.SaveFeedback.State == CacheSavePairState.Saved));
            OnMergeChangesDeleted(changes.Where(change => change.SaveFeedback.State == CacheSavePairState.Deleted));
        }

        internal CacheElementChangeSet<string,T> ExtractChangedBuckets()
        {
            // Collects a clone of every dirty bucket keyed by element UniqueId and leaves the live
            // list with its dirty state cleared.
            var elementToAdd = new CacheElementChangeSet<string, T>();

            IList<CacheElementListEntryBucket<T>> toRemove = new List<CacheElementListEntryBucket<T>>();
            foreach (CacheElementListEntryBucket<T> bucket in _sortedList)
            {
                if (!bucket.IsDirty) 
                    continue;

                // The clone is added before the dirty flags below are cleared.
                elementToAdd.Add(bucket.Element.UniqueId, bucket.Clone());
                if (bucket.State == CacheElementListEntryState.Removed)
                    toRemove.Add(bucket);
                else
                {
                    bucket.Element.RemoveDirtyFlag();
                    bucket.RemoveDirtyFlag();
                }
            }

            // Buckets marked Removed leave the list only after the loop, once their clones are in
            // the change set.
            RemoveItems(toRemove);
            return elementToAdd;
        }

        #endregion

        #region Helper

        #region Merging

        private void MergeRemoveNonExistingBucket(CacheElementList<T> toMerge, CacheElementListEntryBucket<T> bucketInCache, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            CacheElementListEntryBucket<T> foundBucket;

            // Only Unmodified buckets that the merged list no longer contains are deleted; local
            // buckets in any other state are kept.
            if (bucketInCache.State != CacheElementListEntryState.Unmodified || 
                toMerge.TryRetrieveReferencedBucket(out foundBucket, bucketInCache)) 
                return;

            RemoveItem(bucketInCache.Element);
            // The removal happens even when the save state is Error, but neither Change nor
            // IntegrityInvalidate is raised then.
            if (saveProgressFeedback.State != CacheSavePairState.Error)
                OnIntegrityInvalidate(true, CacheElementListChangeAction.Remove, bucketInCache);
        }

        private CacheElementListEntryBucket<T> CreateBucket(T elementToAdd, CacheElementListEntryState state, CacheElementListEntryState originalState)
        {
            CacheElementListEntryBucket<T> newBucket = CreateBucket();
            newBucket.Element = elementToAdd;
            newBucket.State = state;
            newBucket.OriginalState = originalState;
            return newBucket;
        }

        private CacheElementListEntryBucket<T> CreateBucket(T elementToAdd, CacheElementListEntryState initialState)
        {
            // Sets OriginalState equal to the given initial state.
            return CreateBucket(elementToAdd, initialState, initialState);
        }

        private CacheElementListEntryBucket<T> CreateBucket()
        {
            return new CacheElementListEntryBucket<T>();
        }

        internal void ForceAdd(T elementToAdd, bool causesIntegrityInvalidateEvent, CacheElementListEntryState state = CacheElementListEntryState.Unmodified, 
            CacheElementListEntryState originalState = CacheElementListEntryState.Unmodified)
        {
            //note: Will allocate memory (GC)
            PreCondition.AssertNotNull(elementToAdd, "elementToAdd");

            // Replaces any matching bucket, found by the same lookup chain, with a fresh one
            // carrying the given states, and reports Add without any duplicate check.
            RemoveItem(elementToAdd);
            CacheElementListEntryBucket<T> newBucket = CreateBucket(elementToAdd, state, originalState);
            AddItem(newBucket);
            OnIntegrityInvalidate(causesIntegrityInvalidateEvent, CacheElementListChangeAction.Add, newBucket);
        }

        internal void ForceRemove(T elementToRemove, bool causesIntegrityInvalidateEvent)
        {
            PreCondition.AssertNotNull(elementToRemove, "elementToRemove");

            // Deletes physically whatever the OriginalState, unlike Remove; events are raised only
            // when something was removed.
            CacheElementListEntryBucket<T> removedBucket = RemoveItem(elementToRemove);
            if (removedBucket != null)
                OnIntegrityInvalidate(causesIntegrityInvalidateEvent, CacheElementListChangeAction.Remove, removedBucket);
        }

        private void AddRange(IEnumerable<T> entries)
        {
            if (entries == null)
                return;

            foreach (T entry in entries)
            {
                AddItem(entry);
            }
        }

        private void AddItem(T toAdd)
        {
            AddItem(CreateBucket(toAdd, CacheElementListEntryState.Unmodified));
        }

        private void AddItem(CacheElementListEntryBucket<T> toAdd)
        {
            // Every stored bucket needs an element because both structures rely on its UniqueId.
            if (toAdd.Element == null)
                throw new InvalidOperationException(Resources.ExcCacheElemListInvalidBucket);

            // Parent is set on every path that stores a bucket, including imported clones and
            // merged new buckets.
            toAdd.Element.Parent = _parent;

            // Indexer assignment overwrites any existing entry for that UniqueId rather than
            // throwing.
            _indexedList[toAdd.Element.UniqueId] = toAdd;
            _sortedList.Add(toAdd);
        }

        private CacheElementListEntryBucket<T> RemoveItem(T elementToRemove) 
        {
            CacheElementListEntryBucket<T> referencedBucketInCache;

            if (TryRetrieveReferencedBucket(out referencedBucketInCache, elementToRemove))
            {
                // The index entry is removed by the stored element's UniqueId, which can differ
                // from elementToRemove's when the match came from Id or Equals.
                _indexedList.Remove(referencedBucketInCache.Element.UniqueId);
                _sortedList.Remove(referencedBucketInCache);
            }

            // Returns the removed bucket, or null when nothing matched.
            return referencedBucketInCache;
        }

        private void RemoveItems(IEnumerable<CacheElementListEntryBucket<T>> toRemove)
        {
            foreach (CacheElementListEntryBucket<T> bucket in toRemove)
            {
                RemoveItem(bucket.Element);
            }
        }

        internal CacheElementListEntryBucket<T> TryGetBucketByUniqueId(string uniqueId)
        {
            // Unfiltered lookup, so Removed buckets are returned too.
            return _indexedList.ContainsKey(uniqueId) ? _indexedList[uniqueId] : null;
        }

        private CacheElementListEntryBucket<T> TryGetBucketById(int id)
        {
            // Linear scan in insertion order, Removed buckets included; the first Id match wins.
            foreach (CacheElementListEntryBucket<T> element in _sortedList)
            {
                if (element.Element.Id != id)
                    continue;

                return element;
            }

            return null;
        }

        private CacheElementListEntryBucket<T> TryGetBucketByEquals(T toCompare)
        {
            foreach (CacheElementListEntryBucket<T> element in _sortedList)
            {
                // Calls the stored element's Equals, so that type's override decides the match.
                if (!element.Element.Equals(toCompare))
                    continue;

                return element;
            }

            return null;
        }
        #endregion

        #region Importing

        private void ImportDataChanges(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            // Order matters: ids are imported before buckets are merged, and changes are accepted
            // only after the merge.
            ImportIds(changes);
            ImportChangesOnBuckets(changes);
            AcceptChanges(changes);
        }

        private void AcceptChanges(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            // Every change is marked Accepted, but ChangesAccepted is called only on elements
            // still indexed under that UniqueId after the merge.
            changes.ForEach(elementToAccept =>
                                {
                                    elementToAccept.SaveFeedback.Accepted = true;
                                    if (_indexedList.ContainsKey(elementToAccept.Bucket.Element.UniqueId))
                                        _indexedList[elementToAccept.Bucket.Element.UniqueId]
                                            .Element.ChangesAccepted();
                                });
        }

        private void ImportChangesOnBuckets(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            foreach (CacheElementMergeInfo<T> change in changes)
            {
                MergeBucket(change.Bucket, change.SaveFeedback);
            }
        }

        private void MergeBucket(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            PreCondition.AssertNotNull(toMerge, "toMerge");
            PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");

            // Dispatches to the overridable per-state handlers; a state outside these four throws
            // ArgumentOutOfRangeException.
            switch (saveProgressFeedback.State)
            {
                case CacheSavePairState.Saved:
                    OnMergeBucketChangeSaved(toMerge, saveProgressFeedback);
                    break;
                case CacheSavePairState.Deleted:
                    OnMergeBucketChangeDeleted(toMerge, saveProgressFeedback);
                    break;
                case CacheSavePairState.Updated:
                    OnMergeBucketChangeInvalidateData(toMerge, saveProgressFeedback);
                    break;
                case CacheSavePairState.Error:
                    OnMergeBucketChangeError(toMerge, saveProgressFeedback);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ImportFailedBucketChanges(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            CacheElementListEntryBucket<T> referencedBucketInCache;
            if (TryRetrieveReferencedBucket(out referencedBucketInCache, toMerge))
            {
                // After a failed save the clone is merged into the cache only when both revisions
                // still agree, such as 5 and 5; 5 against 6 leaves the cached bucket alone.
                // Unknown buckets are added.
                if (toMerge.CacheRevision == referencedBucketInCache.CacheRevision)       // only if clone and original are the same
                    ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
            }
            else
                ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
        }

        private void ImportBucketChanges(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            // Saved buckets that are not Unmodified, such as New or Removed ones, are not imported
            // here.
            if (toMerge.State != CacheElementListEntryState.Unmodified)
                return;

            CacheElementListEntryBucket<T> referencedBucketInCache;
            if (TryRetrieveReferencedBucket(out referencedBucketInCache, toMerge))
            {
                // An existing bucket is updated only if it has no newer local changes.
                if (!referencedBucketInCache.CurrentIsDirty)            // only change when no changes came while the save took place
                {
                    ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
                }
            }
            else
                ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
        }

        private void ForceImportBucketChanges(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            CacheElementListEntryBucket<T> referencedBucketInCache;
            // Updated and Deleted results are applied unconditionally: an existing bucket is
            // merged, otherwise a new one is added.
            if (TryRetrieveReferencedBucket(out referencedBucketInCache, toMerge))
            {
                ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
            }
            else
                ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
        }

        private void ImportBucketChangesOnExistingBucket(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback, CacheElementListEntryBucket<T> referencedBucketInCache)
        {
            referencedBucketInCache.MergeChanges(toMerge, saveProgressFeedback);
            // Reports action None with the incoming bucket rather than the cached one, and always
            // raises IntegrityInvalidate.
            OnIntegrityInvalidate(true, CacheElementListChangeAction.None, toMerge);
        }

        private void ImportBucketChangesOnNewBucket(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            CacheElementListEntryBucket<T> newBucket = CreateBucket();
            // The empty bucket is filled by MergeChanges before AddItem, which needs its element
            // set.
            newBucket.MergeChanges(toMerge, saveProgressFeedback);
            AddItem(newBucket);

            // On Error the bucket is still added, but no event is raised.
            if (saveProgressFeedback.State != CacheSavePairState.Error)
                OnIntegrityInvalidate(true, CacheElementListChangeAction.Add, newBucket);
        }

        #endregion

        #endregion

        #region Events
        #region IntegrityInvalidate event

        internal event EventHandler<CacheElementListChangedEventArgs<T>> IntegrityInvalidate
        {
            // Handlers are kept in _integrityInvalidateEvents instead of a delegate field.
            add { _integrityInvalidateEvents.Add(value); }
            remove { _integrityInvalidateEvents.Remove(value); }
        }

        private void OnIntegrityInvalidate(CacheElementListChangedEventArgs<T> args)
        {
            _integrityInvalidateEvents.Raise(this, args);
        }

        private void OnIntegrityInvalidate(bool fireEvent, CacheElementListChangeAction changeAction, CacheElementListEntryBucket<T> bucket)
        {
            // The same args instance is passed to both events.
            var e = new CacheElementListChangedEventArgs<T>
                {
                    ChangeAction = changeAction,
                    Bucket = bucket
                };

            OnChange(e);

            if (fireEvent)
                OnIntegrityInvalidate(e);
        }

        #endregion

        #region Change event

        internal event EventHandler<CacheElementListChangedEventArgs<T>> Change
        {
            add { _changeEvents.Add(value); }
            remove { _changeEvents.Remove(value); }
        }

        private void OnChange(CacheElementListChangedEventArgs<T> args)
        {
            _changeEvents.Raise(this, args);
        }
        #endregion

        #region Merge events

        #region protected functions
        /// <summary>
        /// Overridable per-state handlers used by MergeBucket; a subclass can change how one save
        /// state is imported.
        /// </summary>
        protected virtual void OnMergeBucketChangeError(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ImportFailedBucketChanges(toMerge, saveProgressFeedback);
        }

        protected virtual void OnMergeBucketChangeInvalidateData(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForceImportBucketChanges(toMerge, saveProgressFeedback);
        }

        protected virtual void OnMergeBucketChangeSaved(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ImportBucketChanges(toMerge, saveProgressFeedback);
        }

        protected virtual void OnMergeBucketChangeDeleted(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForceImportBucketChanges(toMerge, saveProgressFeedback);
        }
        #endregion

        private void OnMergeChangesError(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            // Error entries are merged bucket by bucket only, without importing ids or accepting
            // changes.
            ImportChangesOnBuckets(changes);
        }

        private void OnMergeChangesInvalidateData(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            ImportDataChanges(changes);
        }

        private void OnMergeChangesSaved(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            // Saved entries, like Updated ones, go through the full ImportDataChanges sequence.
            ImportDataChanges(changes);
        }

        /// <summary>
        /// This overload takes no action for Deleted entries.
        /// </summary>
        private void OnMergeChangesDeleted(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
        }
        #endregion

        #endregion

        #endregion
    }
}
