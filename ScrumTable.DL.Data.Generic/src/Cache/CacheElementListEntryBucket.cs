using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// An element of a list together with its state in the list (new, removed, unmodified).
    /// </summary>
    public class CacheElementListEntryBucket<T> where T : class, ICacheElement
    {
        public T Element { get; set; }

        public CacheElementListEntryState State { get; set; }

        /// <summary>
        /// The state the element had in the list when it was last saved or loaded.
        /// </summary>
        public CacheElementListEntryState OriginalState { get; set; }

        public bool IsDirty
        {
            get { return State != CacheElementListEntryState.Unmodified || (Element != null && Element.IsDirty); }
        }

        public bool CurrentIsDirty
        {
            get { return State != CacheElementListEntryState.Unmodified || (Element != null && Element.CurrentIsDirty); }
        }

        /// <summary>
        /// The back-end revision of the element the bucket holds.
        /// </summary>
        public int CacheRevision
        {
            get { return (Element == null) ? -1 : Element.Revision; }
        }

        public CacheElementListEntryBucket<T> Clone()
        {
            return new CacheElementListEntryBucket<T>
                {
                    Element = (Element == null) ? null : (T)Element.Clone(),
                    State = State,
                    OriginalState = OriginalState
                };
        }

        public void RemoveDirtyFlag()
        {
            State = CacheElementListEntryState.Unmodified;
            OriginalState = CacheElementListEntryState.Unmodified;
        }

        /// <summary>
        /// Takes the element and state a saved copy of this bucket came back with.
        /// </summary>
        public void MergeChanges(CacheElementListEntryBucket<T> toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            PreCondition.AssertNotNull(toMerge, "toMerge");
            PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");

            if (Element == null)
            {
                Element = toMerge.Element;
                State = toMerge.State;
                OriginalState = toMerge.OriginalState;
                return;
            }
            Element.MergeChanges(toMerge.Element, saveProgressFeedback);
            if (saveProgressFeedback.State == CacheSavePairState.Error && toMerge.State != CacheElementListEntryState.Unmodified)
            {
                State = toMerge.State;
                OriginalState = toMerge.OriginalState;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Element, State);
        }
    }

    /// <summary>
    /// A saved bucket and what its saving gave.
    /// </summary>
    public class CacheElementMergeInfo<T> where T : class, ICacheElement
    {
        public CacheElementMergeInfo(CacheElementListEntryBucket<T> bucket, ICacheSaveProgressFeedback saveFeedback)
        {
            PreCondition.AssertNotNull(bucket, "bucket");
            PreCondition.AssertNotNull(saveFeedback, "saveFeedback");

            Bucket = bucket;
            SaveFeedback = saveFeedback;
        }

        public CacheElementListEntryBucket<T> Bucket { get; private set; }

        public ICacheSaveProgressFeedback SaveFeedback { get; private set; }
    }

    /// <summary>
    /// An element was added to or removed from a list (below the given parent chain).
    /// </summary>
    public class CacheElementListChangedEventArgs<T> : EventArgs where T : class, ICacheElement
    {
        public CacheElementListChangeAction ChangeAction { get; set; }

        public CacheElementListEntryBucket<T> Bucket { get; set; }

        public ValueChain<string> ParentChain { get; set; }
    }
}
