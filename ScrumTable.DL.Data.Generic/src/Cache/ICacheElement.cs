using System;
using System.ComponentModel;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// How a list finds an element it holds: by unique id, by back-end id, or by equality.
    /// </summary>
    [Flags]
    public enum CacheElementCompareMethod
    {
        UniqueId = 0,
        Id = 1,
        Equals = 2
    }

    /// <summary>
    /// The state of an element in a list since the list was last saved.
    /// </summary>
    public enum CacheElementListEntryState
    {
        Unmodified,
        New,
        Removed,

        /// <summary>The name the TFS driver gives a new entry.</summary>
        Created = New,

        /// <summary>The name the TFS driver gives a removed link.</summary>
        Changed = Removed
    }

    public enum CacheElementListChangeAction
    {
        None,
        Add,
        Remove
    }

    /// <summary>
    /// What the saving of a change gave: it was saved, deleted, replaced by newer back-end data,
    /// or it failed; Undefined where nothing is to be merged back.
    /// </summary>
    public enum CacheSavePairState
    {
        Undefined,
        Saved,
        Deleted,
        Updated,
        Error,

        /// <summary>The name the TFS driver gives an element reloaded from the back end.</summary>
        Changed = Updated,

        /// <summary>The name the TFS driver gives a saved iteration.</summary>
        Succeeded = Saved,

        /// <summary>The name the TFS driver gives an iteration it could not save.</summary>
        Failed = Error
    }

    /// <summary>
    /// The kind of link list of a work item: links to its children or to its parents.
    /// </summary>
    public enum CacheWorkItemLinkCollection
    {
        Parent,
        Child
    }

    /// <summary>
    /// The id of an element, locally (UniqueId) and in the back end (Id, Revision).
    /// </summary>
    public interface ICacheIdentity
    {
        string UniqueId { get; }

        string Category { get; }

        int Id { get; }

        int Revision { get; }

        bool HasId { get; }
    }

    /// <summary>
    /// An element whose changes are tracked until it is saved.
    /// </summary>
    public interface ICacheTrackedElement
    {
        bool IsDirty { get; }

        bool CurrentIsDirty { get; }

        void RemoveDirtyFlag();

        void MergeChanges(ICacheTrackedElement toMerge, ICacheSaveProgressFeedback saveProgressFeedback);
    }

    /// <summary>
    /// An element of the data cache: a project, a work item, a member, ...
    /// </summary>
    public interface ICacheElement : ICacheTrackedElement, ICacheIdentity, ICloneable, IDisposable, INotifyPropertyChanged, INotifyPropertyChanging
    {
        string Name { get; }

        string ReferenceName { get; }

        string BackEndId { get; }

        ICacheElement Parent { get; set; }

        CacheContext OwnerContext { get; }

        CacheProject Project { get; }

        void CloneIdentities(CacheIdentityStore target);

        void ChangesAccepted();
    }

    /// <summary>
    /// A list of cache elements, found by unique id.
    /// </summary>
    public interface ICacheElementList
    {
        int Count { get; }

        object TryGetById(string uniqueId);

        TChild TryGetById<TChild>(string uniqueId) where TChild : class;
    }

    public interface ICacheElementList<T> : ICacheElementList, System.Collections.Generic.IEnumerable<T> where T : class, ICacheElement
    {
        T this[string uniqueId] { get; }

        bool Contains(string uniqueId);
    }

    /// <summary>
    /// What the saving of one change gave, handed back to the cache to merge.
    /// </summary>
    public interface ICacheSaveProgressFeedback
    {
        CacheSavePairState State { get; }

        bool Accepted { get; set; }
    }
}
