/*
 * Holds what is taken from a project for one save: the changed iteration and work item buckets, an
 * identity store and the project's last save time. For each changed bucket the constructor makes a
 * save pair, keyed by the element's unique id. Savers fill in the state, acceptance and errors of
 * each pair, and MarkChangesAs and MarkChangesAsError set them for all pairs at once.
 * RemoveDirtyFlags clears the dirty flags of the changed elements and their buckets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// The changes of a project taken for saving (copies of the changed iterations and work
    /// items), and what the saving of each gave.
    /// </summary>
    public class CacheDataChanges
    {
        /// <summary>
        /// Gives a set with no project, empty change sets and a LastSaveTime of DateTime.MinValue,
        /// so ChangedElementCount is 0.
        /// </summary>
        public CacheDataChanges()
            : this(null, new CacheElementChangeSet<string, CacheIteration>(), new CacheElementChangeSet<ValueChain<string>, CacheWorkItem>(), new CacheIdentityStore())
        {
        }

        internal CacheDataChanges(CacheProject project, CacheElementChangeSet<string, CacheIteration> changedIterations, CacheElementChangeSet<ValueChain<string>, CacheWorkItem> changedWorkItems, CacheIdentityStore identities)
        {
            Project = project;
            ChangedIterations = changedIterations;
            ChangedWorkItems = changedWorkItems;
            Identities = identities;
            LastSaveTime = (project == null) ? DateTime.MinValue : project.LastSaveTime;
            // The save pairs are built once here, from the change sets as they are now, and keyed
            // by the elements' unique ids. ToDictionary throws ArgumentException if two buckets
            // hold elements with the same unique id.
            IterationsToSync = changedIterations.ToDictionary(pair => pair.Value.Element.UniqueId, pair => new CacheSavePair<CacheElementListEntryBucket<CacheIteration>>(pair.Value));
            WorkItemsToSync = changedWorkItems.ToDictionary(pair => pair.Value.Element.UniqueId, pair => new CacheSavePair<CacheElementListEntryBucket<CacheWorkItem>>(pair.Value));
        }

        public CacheProject Project { get; private set; }

        public CacheElementChangeSet<string, CacheIteration> ChangedIterations { get; private set; }

        /// <summary>
        /// The changed work items by their id chain in the project.
        /// </summary>
        public CacheElementChangeSet<ValueChain<string>, CacheWorkItem> ChangedWorkItems { get; private set; }

        public IDictionary<string, CacheSavePair<CacheElementListEntryBucket<CacheIteration>>> IterationsToSync { get; private set; }

        public IDictionary<string, CacheSavePair<CacheElementListEntryBucket<CacheWorkItem>>> WorkItemsToSync { get; private set; }

        public CacheIdentityStore Identities { get; private set; }

        /// <summary>
        /// Makes the unique ids of elements the identity store does not know yet.
        /// </summary>
        public Func<string> IdentitiesIdGenerator
        {
            // Each call of the returned delegate gives a new GUID string from the factory's static
            // NewUniqueId.
            get { return CacheElementFactory.NewUniqueId; }
        }

        /// <summary>
        /// Starts at the project's LastSaveTime and can be set, so a save can record a new time.
        /// </summary>
        public DateTime LastSaveTime { get; set; }

        public int ChangedElementCount
        {
            // Counts the change set entries; 2 changed iterations and 5 changed work items give 7.
            get { return ChangedIterations.Count + ChangedWorkItems.Count; }
        }

        public void RemoveDirtyFlags()
        {
            foreach (var bucket in ChangedIterations.Values)
            {
                // The element and its bucket each carry a dirty flag, and both are cleared.
                bucket.Element.RemoveDirtyFlag();
                bucket.RemoveDirtyFlag();
            }
            foreach (var bucket in ChangedWorkItems.Values)
            {
                bucket.Element.RemoveDirtyFlag();
                bucket.RemoveDirtyFlag();
            }
        }

        public void MarkChangesAs(CacheSavePairState state)
        {
            foreach (ICacheSavePair pair in SavePairs)
            {
                pair.State = state;
            }
        }

        public void MarkChangesAsError(Exception error)
        {
            foreach (ICacheSavePair pair in SavePairs)
            {
                // Each pair gets its own CacheSaveError wrapping the same exception, so HasError
                // becomes true for every pair.
                pair.State = CacheSavePairState.Error;
                pair.Errors.Add(new CacheSaveError(error));
            }
        }

        private IEnumerable<ICacheSavePair> SavePairs
        {
            // Iteration pairs come first, then work item pairs, and both dictionaries are
            // enumerated anew on each access.
            get { return IterationsToSync.Values.Cast<ICacheSavePair>().Concat(WorkItemsToSync.Values.Cast<ICacheSavePair>()); }
        }
    }

    /// <summary>
    /// Lets MarkChangesAs and MarkChangesAsError set the state and errors of pairs of both bucket
    /// types through one interface.
    /// </summary>
    internal interface ICacheSavePair
    {
        CacheSavePairState State { get; set; }

        IList<CacheSaveError> Errors { get; }
    }

    /// <summary>
    /// A bucket taken for saving and what its saving gave.
    /// </summary>
    public class CacheSavePair<TBucket> : ICacheSaveProgressFeedback, ICacheSavePair
    {
        public CacheSavePair(TBucket bucket)
        {
            Bucket = bucket;
            Errors = new List<CacheSaveError>();
        }

        public TBucket Bucket { get; private set; }

        public CacheSavePairState State { get; set; }

        public bool Accepted { get; set; }

        public IList<CacheSaveError> Errors { get; private set; }

        public bool HasError
        {
            // A pair counts as failed when its state is Error or when any error was added, even if
            // State was later set to another value.
            get { return State == CacheSavePairState.Error || Errors.Count > 0; }
        }
    }

    /// <summary>
    /// Why the back end refused a field.
    /// </summary>
    public enum CacheSaveErrorReason
    {
        NoError,
        Unknown,
        Empty,
        NotEmpty,
        TooLong
    }

    /// <summary>
    /// A field the back end refused to save, or the error a whole save failed with.
    /// </summary>
    public class CacheSaveError
    {
        /// <summary>
        /// An error of a whole save, with no field data and the reason Unknown.
        /// </summary>
        public CacheSaveError(Exception error)
            : this(error, null, null, null, null, CacheSaveErrorReason.Unknown)
        {
        }

        public CacheSaveError(Exception error, string fieldDisplayName, string fieldMappedName, object originalValue, object value, CacheSaveErrorReason reason)
        {
            Error = error;
            FieldDisplayName = fieldDisplayName;
            FieldMappedName = fieldMappedName;
            OriginalValue = originalValue;
            Value = value;
            Reason = reason;
        }

        public Exception Error { get; private set; }

        public string FieldDisplayName { get; private set; }

        public string FieldMappedName { get; private set; }

        public object OriginalValue { get; private set; }

        public object Value { get; private set; }

        public CacheSaveErrorReason Reason { get; private set; }
    }
}
