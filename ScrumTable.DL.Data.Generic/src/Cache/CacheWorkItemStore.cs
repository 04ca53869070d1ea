/*
 * Holds a project's cached work items in an index that finds each item by numeric id, by unique id
 * and by its place in a chain-keyed hierarchy, and keeps that index consistent as items and links
 * change. Items enter through the constructor's bulk load, through Add, or through a merge of save
 * feedback. Each one is wrapped in a state-tracking bucket, wired to the store's link,
 * iteration-path and attachment handlers, and announced through WorkItemChange. When a link
 * changes, the store mirrors it on the related item and moves the affected item in the hierarchy,
 * raising a Remove and then an Add notification around the move. ExtractChangedBuckets hands dirty
 * buckets out for saving, and MergeChanges later folds the results back in, grouped by save state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;

namespace ScrumTable.DL.Data.Generic.Cache {

  public class CacheWorkItemStore : IEnumerable<CacheWorkItem> {
    /// <summary>
    /// The single index behind every lookup, enumeration and hierarchy change in this store. It is
    /// created with the owner project, so it is never null after construction.
    /// </summary>
    private readonly CacheWorkItemStoreIndex _workItemIndex;
    /// <summary>
    /// Pairs each hierarchy chain with its bucket, taken straight from the index rather than
    /// copied, so it reflects later registrations.
    /// </summary>
    internal IEnumerable<KeyValuePair<ValueChain<String>, CacheElementListEntryBucket<CacheWorkItem>>> Buckets {
      get {
        return _workItemIndex.HierarchicalBuckets;
      }
    }
    private readonly CacheProject _ownerProject;

    /// <summary>
    /// Subscribers are kept in the holder field declared further down. They are raised only while
    /// the owner context has PropagateEvents set.
    /// </summary>
    internal event EventHandler<CacheElementListChangedEventArgs<CacheWorkItem>> WorkItemChange {
      add {
        _workItemChangeEvents.Add(value);
      }
      remove {
        _workItemChangeEvents.Remove(value);
      }
    }

    /// <summary>
    /// Carries attachment changes re-raised from individual work items, with the owning work item's
    /// chain as ParentChain.
    /// </summary>
    internal event EventHandler<CacheElementListChangedEventArgs<CacheAttachment>> AttachmentChange {
      add {
        _changeAttaEvents.Add(value);
      }
      remove {
        _changeAttaEvents.Remove(value);
      }
    }

    /// <summary>
    /// The order matters. AddRange must register every entry before CheckLinkIntegrity runs,
    /// because that check drops any link whose related unique id is not yet in the index. The field
    /// initializers for the event holders run before this body, so the Add notifications raised by
    /// AddRange have valid holders, though no outside handler can be attached yet.
    /// </summary>
    internal CacheWorkItemStore(IDictionary<Int32, CacheWorkItem> entries, CacheProject ownerProject) {
      PreCondition.AssertNotNull(ownerProject, "ownerProject");
      
      _ownerProject = ownerProject;
      _workItemIndex = new CacheWorkItemStoreIndex(ownerProject);
      AddRange(entries);
      CheckLinkIntegrity();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return ((IEnumerable<CacheWorkItem>) _workItemIndex).GetEnumerator();
    }

    IEnumerator<CacheWorkItem> IEnumerable<CacheWorkItem>.GetEnumerator() {
      return ((IEnumerable<CacheWorkItem>) _workItemIndex).GetEnumerator();
    }

    public void CloneIdentities(CacheIdentityStore target) {
      _workItemIndex.ForEach((wi) => {
        wi.CloneIdentities(target);
      });
    }

    /// <summary>
    /// Returns a new list, so callers may keep it while the index changes. Only items whose Type
    /// equals the given type are included.
    /// </summary>
    public ICollection<CacheWorkItem> GetChildren(ValueChain<String> parentIdChain, CacheWorkItemType type) {
      PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

      return _workItemIndex.TryGetByChain(parentIdChain, (wi) => {
        return wi.Type == type;
      }).ToList();
    }

    /// <summary>
    /// Passing no type accepts a child of any type. A child whose type does not match is reported
    /// as null, the same as a missing child.
    /// </summary>
    public CacheWorkItem TryGetChild(ValueChain<String> parentIdChain, String childId, CacheWorkItemType type = null) {
      PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
      PreCondition.AssertNotNull(childId, "childId");

      var result = _workItemIndex.TryGetByChain(parentIdChain, childId);
      return (result != null) &&
             ((type == null) || (result.Type == type)) ? result : null;
    }

    public CacheWorkItem TryGetById(Int32 workItemId) {
      return _workItemIndex.TryGetById(workItemId);
    }

    public ValueChain<String> TryGetChainById(Int32 workItemId) {
      return _workItemIndex.TryGetChainById(workItemId);
    }

    /// <summary>
    /// A caller-added item starts as New in both its State and OriginalState. Its position comes
    /// from the given parent chain rather than from its links, and one Add notification is raised
    /// after it is registered.
    /// </summary>
    public void Add(ValueChain<String> parentIdChain, CacheWorkItem toAdd) {
      PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
      PreCondition.AssertNotNull(toAdd, "toAdd");

      var bucket = CreateWorkItemBucket(toAdd, CacheElementListEntryState.New);
      RegisterWorkItem(bucket);
      _workItemIndex.RegisterInCacheTree(parentIdChain, bucket);
      OnWorkItemChange(new CacheElementListChangedEventArgs<CacheWorkItem> {
        ChangeAction = CacheElementListChangeAction.Add,
        Bucket = bucket,
        ParentChain = parentIdChain
      });
    }
    
    /// <summary>
    /// Holders behind the two public events. They are initialized inline so they exist before the
    /// constructor's AddRange raises its first notification.
    /// </summary>
    private readonly FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<CacheWorkItem>>> _workItemChangeEvents = new FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<CacheWorkItem>>>();
    private readonly FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<CacheAttachment>>> _changeAttaEvents = new FastSmartWeakEvent<EventHandler<CacheElementListChangedEventArgs<CacheAttachment>>>();

    /// <summary>
    /// Each dirty bucket is cloned before its flags are cleared, so the change set keeps the dirty
    /// copy while the cache starts clean. A second call with no edits in between therefore returns
    /// an empty set.
    /// </summary>
    internal CacheElementChangeSet<ValueChain<String>, CacheWorkItem> ExtractChangedBuckets() {
      var changeSet = new CacheElementChangeSet<ValueChain<string>, CacheWorkItem>();
      _workItemIndex.HierarchicalBuckets.ForEach((chainBucketPair) => {
        if(chainBucketPair.Value.IsDirty) {
          changeSet.Add(chainBucketPair.Key, chainBucketPair.Value.Clone());
          chainBucketPair.Value.Element.RemoveDirtyFlag();
          chainBucketPair.Value.RemoveDirtyFlag();
        }
      });
      return changeSet;
    }

    /// <summary>
    /// A null dictionary is taken as nothing to load. Each entry's numeric link ids are first
    /// turned into unique ids using the same dictionary, so the index can place the item through
    /// its parent even when that parent has not been registered yet.
    /// </summary>
    private void AddRange(IDictionary<Int32, CacheWorkItem> entries) {
      if(entries == null) return;

      foreach(var entry in entries) {
        EstablishRelationWithUniqueIds(entry.Value, entries);

        var bucket = CreateWorkItemBucket(entry.Value, CacheElementListEntryState.Unmodified);
        RegisterWorkItem(bucket);

        // The two lambdas let the index look up parents in the raw import pool by numeric id. The
        // chain it returns becomes the ParentChain of the notification below.
        var parentChain = _workItemIndex
          .RegisterInCacheTree((index) => entries.ContainsKey(index),
                               (index) => entries[index],
                               bucket);

        OnWorkItemChange(new CacheElementListChangedEventArgs<CacheWorkItem> {
          ChangeAction = CacheElementListChangeAction.Add,
          Bucket = bucket,
          ParentChain = parentChain
        });
      }
    }

    /// <summary>
    /// The four groups are processed in a fixed order: Error, Updated, Deleted, Saved. Every Where
    /// is lazy and is read several times by the import steps, so the changes sequence must give the
    /// same items each time it is enumerated. A change whose state is none of these four is ignored
    /// here.
    /// </summary>
    internal void MergeChanges(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      PreCondition.AssertNotNull(changes, "changes");

      OnMergeChangesError(changes.Where((change) => change.SaveFeedback.State == CacheSavePairState.Error));
      OnMergeChangesInvalidateData(changes.Where((change) => change.SaveFeedback.State == CacheSavePairState.Updated));
      OnMergeChangesDeleted(changes.Where((change) => change.SaveFeedback.State == CacheSavePairState.Deleted));
      OnMergeChangesSaved(changes.Where((change) => change.SaveFeedback.State == CacheSavePairState.Saved));
    }

    /// <summary>
    /// Sends each change to MergeBucket, which picks the import rule for its save state.
    /// </summary>
    private void ImportChangesOnBuckets(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      changes.ForEach((mergeInfo) => {
        MergeBucket(mergeInfo.Bucket, mergeInfo.SaveFeedback);
      });      
    }

    /// <summary>
    /// The steps build on each other. New items must be in the index before ids are resolved, and
    /// ids must be final before bucket data is merged and links are checked. Accepting comes last,
    /// so it sees the fully merged elements.
    /// </summary>
    private void ImportDataChanges(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      ImportNewWorkItemsIntoIndex(changes);
      ImportAndResolveIds(changes);
      ImportChangesOnBuckets(changes);
      CheckLinkIntegrity();
      AcceptChanges(changes);
    }

    /// <summary>
    /// Failed saves still receive ids and bucket data, but they skip registration, the integrity
    /// check and acceptance, so their local changes stay pending.
    /// </summary>
    private void ImportFailedDataChanges(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      ImportAndResolveIds(changes);
      ImportChangesOnBuckets(changes);
    }

    /// <summary>
    /// The save feedback is marked accepted even when its item is no longer in the index. Only
    /// items that are still indexed get ChangesAccepted on their cached element.
    /// </summary>
    private void AcceptChanges(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      changes.ForEach((elementToAccept) => {
        elementToAccept.SaveFeedback.Accepted = true;
        if(_workItemIndex.Contains(elementToAccept.Bucket.Element.UniqueId)) {
          _workItemIndex[elementToAccept.Bucket.Element.UniqueId].Element.ChangesAccepted();
        }
      });
    }

    /// <summary>
    /// Only unique ids the index does not yet know are registered, so a change that is merged twice
    /// is indexed only once.
    /// </summary>
    private void ImportNewWorkItemsIntoIndex(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      changes.ForEach((mergeInfo) => {
        if(!_workItemIndex.Contains(mergeInfo.Bucket.Element.UniqueId)) {
          _workItemIndex.RegisterInCacheIndex(mergeInfo.Bucket);
        }
      });      
    }

    private void ImportAndResolveIds(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      //remember the works items to import
      IDictionary<String, ICacheIdentity> changedWorkItemIds = new Dictionary<String, ICacheIdentity>();
      // When several changes share a unique id, the later one overwrites the earlier one in this
      // map.
      changes.ForEach((chng) => changedWorkItemIds[chng.Bucket.Element.UniqueId] = chng.Bucket.Element);
      
      foreach(var workItem in _workItemIndex) {
        //we update every element which is potential in the collection
        if(changedWorkItemIds.ContainsKey(workItem.UniqueId)) {
          // For example, if the cached item has Id 7 and the incoming identity has Id 42,
          // AssignId(42) is called and UpdateId(7, 42, uniqueId) re-keys the index. Revision is
          // copied even when the id is unchanged.
          var lastWorkItemId = workItem.Id;
          var newWorkItemId = changedWorkItemIds[workItem.UniqueId];
          workItem.Revision = newWorkItemId.Revision;
          if ((newWorkItemId.HasId) && (lastWorkItemId != newWorkItemId.Id)) {
            workItem.AssignId(newWorkItemId.Id);
            _workItemIndex.UpdateId(lastWorkItemId, newWorkItemId.Id, newWorkItemId.UniqueId);
          }
        }
      }

      //Lets start to update our ids
      foreach(var workItem in _workItemIndex) {
        // This runs as a second pass, so every item already holds its final id before any link
        // copies that id.
        ImportIdsOnLinks(workItem.ParentLinks);
        ImportIdsOnLinks(workItem.ChildLinks);
      }
    }

    /// <summary>
    /// Both directions are filled. First the numeric id is taken from the related item found by
    /// unique id, and then the unique id is taken from the item found by numeric id. This way a
    /// link that carries only one of the two ends up with both when the related item is indexed.
    /// </summary>
    private void ImportIdsOnLinks(CacheElementList<CacheWorkItemLink> links) {
      links.ForEach((link) => {
        if((link.RelatedUnqiueId != "") && _workItemIndex.Contains(link.RelatedUnqiueId)) {
          link.RelatedId = _workItemIndex[link.RelatedUnqiueId].Element.Id;
        }
        
        if((link.RelatedId != -1) && _workItemIndex.Contains(link.RelatedId)) {
          link.RelatedUnqiueId = _workItemIndex[link.RelatedId].Element.UniqueId;
        }
      });
    }

    /// <summary>
    /// Walks both link lists of every indexed item, so that each parent/child link exists on both
    /// ends.
    /// </summary>
    private void CheckLinkIntegrity() {
      foreach(var workItem in _workItemIndex) {
        CheckLinkIntegrityOnLinks(workItem, workItem.ChildLinks, true);
        CheckLinkIntegrityOnLinks(workItem, workItem.ParentLinks, false);
      }
    }

    /// <summary>
    /// Iterates backwards because links may be removed during the walk. A child link from A to B
    /// makes sure B's ParentLinks holds a link back to A, and a parent link makes sure the related
    /// item's ChildLinks holds one. The mirrored link takes the State and OriginalState of the link
    /// it mirrors.
    /// </summary>
    private void CheckLinkIntegrityOnLinks(CacheWorkItem parent, CacheElementList<CacheWorkItemLink> links, Boolean isChildCollection) {
      links.ForEachIndexReverse((link) => {
        //remove link because there is no reference
        if(!_workItemIndex.Contains(link.RelatedUnqiueId)) {
          links.ForceRemove(link, false);
          return;
        }

        //make the integrity to the linked workitems
        var relatedWorkItem = _workItemIndex[link.RelatedUnqiueId].Element;
        var newLinkedWorkItem = _ownerProject.OwnerContext.ElementFactory.CreateWorkItemLink(parent.Id, parent.UniqueId);
        var linkedWorkItemList = isChildCollection ? relatedWorkItem.ParentLinks : relatedWorkItem.ChildLinks;
        if(!linkedWorkItemList.Contains(newLinkedWorkItem)) {
          var linkBucket = links.TryGetBucketByUniqueId(link.UniqueId);
          linkedWorkItemList.ForceAdd(newLinkedWorkItem, false, linkBucket.State, linkBucket.OriginalState);
        }
      });
    }

    /// <summary>
    /// Any other save state throws ArgumentOutOfRangeException.
    /// </summary>
    private void MergeBucket(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      PreCondition.AssertNotNull(toMerge, "toMerge");
      PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");

      switch (saveProgressFeedback.State) {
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

    /// <summary>
    /// Failed data is merged into a connected cached bucket only when both share the same
    /// CacheRevision, so a bucket that changed since the save began is left alone. If no connected
    /// bucket exists, a new one is created.
    /// </summary>
    private void ImportFailedBucketChanges(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      var referencedBucketInCache = (_workItemIndex.Contains(toMerge.Element.UniqueId)) ? _workItemIndex[toMerge.Element.UniqueId] : null;
      if((referencedBucketInCache != null) && referencedBucketInCache.Element.IsContextConnected) {
        if(toMerge.CacheRevision == referencedBucketInCache.CacheRevision) {
          ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
        }
      }
      else {
        ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
      }
    }

    /// <summary>
    /// Incoming buckets that are not Unmodified are skipped. A connected cached bucket is
    /// overwritten only when its current data is not dirty, so local edits made after the save
    /// survive.
    /// </summary>
    private void ImportBucketChanges(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      if (toMerge.State != CacheElementListEntryState.Unmodified) {
        return;
      }

      var referencedBucketInCache = (_workItemIndex.Contains(toMerge.Element.UniqueId)) ? _workItemIndex[toMerge.Element.UniqueId] : null;
      if((referencedBucketInCache != null) && (referencedBucketInCache.Element.IsContextConnected)) {
        if(!referencedBucketInCache.CurrentIsDirty) {
          ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
        }
      }
      else {
        ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
      }
    }

    /// <summary>
    /// Used for Updated feedback. The incoming data always replaces the connected cached bucket,
    /// whatever its dirty state or revision.
    /// </summary>
    private void ForceImportBucketChanges(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      var referencedBucketInCache = (_workItemIndex.Contains(toMerge.Element.UniqueId)) ? _workItemIndex[toMerge.Element.UniqueId] : null;
      if((referencedBucketInCache != null) && referencedBucketInCache.Element.IsContextConnected) {
        ImportBucketChangesOnExistingBucket(toMerge, saveProgressFeedback, referencedBucketInCache);
      }
      else {
        ImportBucketChangesOnNewBucket(toMerge, saveProgressFeedback);
      }
    }

    private void ImportBucketChangesOnExistingBucket(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback, CacheElementListEntryBucket<CacheWorkItem> referencedBucketInCache) {
      referencedBucketInCache.MergeChanges(toMerge, saveProgressFeedback);
    }

    /// <summary>
    /// The incoming bucket is not reused. Its data is merged into a fresh bucket, which is then
    /// wired to the store's handlers and placed in the tree, and the item is announced as added.
    /// </summary>
    private void ImportBucketChangesOnNewBucket(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      var newWiBucket = CreateWorkItemBucket();
      newWiBucket.MergeChanges(toMerge, saveProgressFeedback);
      RegisterWorkItem(newWiBucket);

      var parentChain = _workItemIndex.RegisterInCacheTree(newWiBucket);
      OnWorkItemChange(new CacheElementListChangedEventArgs<CacheWorkItem> {
        ChangeAction = CacheElementListChangeAction.Add,
        Bucket = newWiBucket,
        ParentChain = parentChain
      });
    }

    /// <summary>
    /// The subscriptions are how later link, iteration-path and attachment edits on the element
    /// reach this store. Setting Parent ties the element to the owner project.
    /// </summary>
    private void RegisterWorkItem(CacheElementListEntryBucket<CacheWorkItem> toImport) {
      toImport.Element.ParentLinksIntegrityInvalidate += OnWorkItemLinkIntegrityInvalidate;
      toImport.Element.ChildLinksIntegrityInvalidate += OnWorkItemLinkIntegrityInvalidate;
      toImport.Element.IterationPathIntegrityInvalidate += OnWorkItemIterationPathIntegrityInvalidate;
      toImport.Element.AttachmentsChange += OnWorkItemAttachmentChangeNotification;
      toImport.Element.Parent = _ownerProject;
    }

    /// <summary>
    /// Only links whose RelatedId is a key of the import pool get a unique id. Other links keep
    /// theirs, and CheckLinkIntegrity later removes links whose related unique id is not indexed.
    /// </summary>
    private void EstablishRelationWithUniqueIds(CacheWorkItem toImport, IDictionary<Int32, CacheWorkItem> workItemPool) {
      //inject parent/child links
      foreach(var childLink in toImport.ChildLinks) {
        if(workItemPool.ContainsKey(childLink.RelatedId)) {
          childLink.RelatedUnqiueId = workItemPool[childLink.RelatedId].UniqueId;
        }
      }
      var parentLink = toImport.ParentLink;
      if((parentLink != null) && workItemPool.ContainsKey(parentLink.RelatedId)) {
        toImport.ParentLink.RelatedUnqiueId = workItemPool[parentLink.RelatedId].UniqueId;
      }
    }

    /// <summary>
    /// State and OriginalState start equal: New for Add and Unmodified for bulk loads.
    /// </summary>
    private CacheElementListEntryBucket<CacheWorkItem> CreateWorkItemBucket(CacheWorkItem element, CacheElementListEntryState initialState) {
      var bucket = CreateWorkItemBucket();
      bucket.Element = element;
      bucket.OriginalState = initialState;
      bucket.State = initialState;
      return bucket;
    }

    private CacheElementListEntryBucket<CacheWorkItem> CreateWorkItemBucket() {
      return new CacheElementListEntryBucket<CacheWorkItem>();
    }

    /// <summary>
    /// The Remove notification is raised only when the item is already indexed, since building it
    /// reads the item's bucket and chain. The Add notification always follows the change, so
    /// listeners see the item leave its old parent chain and appear under its new one.
    /// </summary>
    private void ChangeWorkItemIndexWithEvents(String uniqueElementId, Action toCall) {
      if(_workItemIndex.Contains(uniqueElementId)) {
        FireChangeWorkItemIndexBeforeEvent(uniqueElementId);
      }
      toCall();
      FireChangeWorkItemIndexAfterEvent(uniqueElementId);
    }

    /// <summary>
    /// Raised before the hierarchy changes, so ParentChain is the parent part of the item's old
    /// chain.
    /// </summary>
    private void FireChangeWorkItemIndexBeforeEvent(String uniqueElementId) {
      OnWorkItemChange(new CacheElementListChangedEventArgs<CacheWorkItem> {
        Bucket = _workItemIndex[uniqueElementId],
        ChangeAction = CacheElementListChangeAction.Remove,
        ParentChain = _workItemIndex.TryGetChainById(uniqueElementId).ParentChain
      });
    }

    private void FireChangeWorkItemIndexAfterEvent(String uniqueElementId) {
      OnWorkItemChange(new CacheElementListChangedEventArgs<CacheWorkItem> {
        Bucket = _workItemIndex[uniqueElementId],
        ChangeAction = CacheElementListChangeAction.Add,
        ParentChain = _workItemIndex.TryGetChainById(uniqueElementId).ParentChain
      });
    }

    /// <summary>
    /// All work item notifications pass through here, so turning off PropagateEvents on the owner
    /// context silences every one of them.
    /// </summary>
    private void OnWorkItemChange(CacheElementListChangedEventArgs<CacheWorkItem> args) {
      if(_ownerProject.OwnerContext.PropagateEvents) {
        _workItemChangeEvents.Raise(this, args);
      }
    }

    private void OnAttachmentChange(CacheElementListChangedEventArgs<CacheAttachment> args) {
      if(_ownerProject.OwnerContext.PropagateEvents) {
        _changeAttaEvents.Raise(this, args);
      }
    }

    /// <summary>
    /// The four protected hooks map save states to import rules. Error compares revisions, Updated
    /// always imports, and Saved and Deleted import only into buckets without local edits.
    /// </summary>
    protected virtual void OnMergeBucketChangeError(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      ImportFailedBucketChanges(toMerge, saveProgressFeedback);
    }

    protected virtual void OnMergeBucketChangeInvalidateData(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      ForceImportBucketChanges(toMerge, saveProgressFeedback);
    }

    protected virtual void OnMergeBucketChangeSaved(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      ImportBucketChanges(toMerge, saveProgressFeedback);
    }

    protected virtual void OnMergeBucketChangeDeleted(CacheElementListEntryBucket<CacheWorkItem> toMerge, ICacheSaveProgressFeedback saveProgressFeedback) {
      ImportBucketChanges(toMerge, saveProgressFeedback);
    }

    private void OnMergeChangesError(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      ImportFailedDataChanges(changes);
    }
    
    private void OnMergeChangesInvalidateData(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      ImportDataChanges(changes);
    }

    private void OnMergeChangesSaved(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      ImportDataChanges(changes);
    }

    private void OnMergeChangesDeleted(IEnumerable<CacheElementMergeInfo<CacheWorkItem>> changes) {
      // actually nothing to do here but to call import changes!
      ImportChangesOnBuckets(changes);
    }

    /// <summary>
    /// The index calls the first callback before the move and the second after it, so the Remove
    /// notification carries the old chain and the Add notification the new one.
    /// </summary>
    private void OnWorkItemIterationPathIntegrityInvalidate(object sender, EventArgs e) {
      var wiUniqueId = ((CacheWorkItem) sender).UniqueId;
      _workItemIndex.UpdateHierarchyMove(wiUniqueId, () => {
        FireChangeWorkItemIndexBeforeEvent(wiUniqueId);
      }, () => {
        FireChangeWorkItemIndexAfterEvent(wiUniqueId);
      });
    }
    
    /// <summary>
    /// ParentChain is the sending work item's own full chain, found by its numeric Id, because that
    /// work item owns the attachment.
    /// </summary>
    private void OnWorkItemAttachmentChangeNotification(object sender, CacheWorkItemAttachmentChangedEventArgs changeArgs) {
      OnAttachmentChange(new CacheElementListChangedEventArgs<CacheAttachment> {
        Bucket = changeArgs.InnerEvent.Bucket,
        ChangeAction = changeArgs.InnerEvent.ChangeAction,
        ParentChain = _workItemIndex.TryGetChainById(((CacheWorkItem) sender).Id)
      });
    }

    /// <summary>
    /// Only Add and Remove changes are mirrored. Any other change action is ignored.
    /// </summary>
    private void OnWorkItemLinkIntegrityInvalidate(object sender, CacheWorkItemLinkChangedEventArgs changeArgs) {
      switch(changeArgs.InnerEvent.ChangeAction) {
        case CacheElementListChangeAction.Add:
          OnWorkItemLinkAdded(new UpdateContext(this, (CacheWorkItem) sender, changeArgs));
          break;
        case CacheElementListChangeAction.Remove:
          OnWorkItemLinkRemoved(new UpdateContext(this, (CacheWorkItem) sender, changeArgs));
          break;
      }
    }

    /// <summary>
    /// Mirrors the removal on the related item. ForceRemove is used while a merge is in progress
    /// and Remove otherwise. When a child link was removed, the related item is the child and its
    /// place in the hierarchy is recomputed. When a parent link was removed, the current item is
    /// the child instead.
    /// </summary>
    private void OnWorkItemLinkRemoved(UpdateContext updateCtx) {
      if(_ownerProject.OwnerContext.IsInMergeProcess) {
        updateCtx.ReferencedWorkItemLinkCollection.ForceRemove(updateCtx.CurrentWorkItemLink, false);
      }
      else {
        updateCtx.ReferencedWorkItemLinkCollection.Remove(updateCtx.CurrentWorkItemLink, false);
      }

      if(updateCtx.ChangedCollection == CacheWorkItemLinkCollection.Child) {
        ChangeWorkItemIndexWithEvents(updateCtx.ReferencedWorkItem.UniqueId, () => {
          _workItemIndex.UpdateHierarchyRemove(updateCtx.ReferencedWorkItem.UniqueId);
        });
      }
      else {
        ChangeWorkItemIndexWithEvents(updateCtx.CurrentWorkItem.UniqueId, () => {
          _workItemIndex.UpdateHierarchyRemove(updateCtx.CurrentWorkItem.UniqueId);
        });
      }
    }

    /// <summary>
    /// Mirrors an added link onto the related item after clearing any earlier entry there. During a
    /// merge, the mirror is force-added as Unmodified in both State and OriginalState. Outside a
    /// merge, the normal Add is used. The child of the pair is then re-placed in the hierarchy, as
    /// on removal.
    /// </summary>
    private void OnWorkItemLinkAdded(UpdateContext updateCtx) {
      if(_ownerProject.OwnerContext.IsInMergeProcess) {
        //there can be only one parent link! remove old ones!
        RemoveExistingWorkItemParentLink(updateCtx,
          childToRemoveOnCurrent => updateCtx.CurrentWorkItemLinkCollection.ForceRemove(childToRemoveOnCurrent, true),
          childToRemoveOnReferenced => updateCtx.ReferencedWorkItemLinkCollection.ForceRemove(childToRemoveOnReferenced, true));
        updateCtx.ReferencedWorkItemLinkCollection.ForceAdd(updateCtx.CurrentWorkItemLink, false, CacheElementListEntryState.Unmodified, CacheElementListEntryState.Unmodified);
      }
      else {
        //again: one parent! remove old ones!
        RemoveExistingWorkItemParentLink(updateCtx,
          childToRemoveOnCurrent => updateCtx.CurrentWorkItemLinkCollection.Remove(childToRemoveOnCurrent, true),
          childToRemoveOnReferenced => updateCtx.ReferencedWorkItemLinkCollection.Remove(childToRemoveOnReferenced, true));
        updateCtx.ReferencedWorkItemLinkCollection.Add(updateCtx.CurrentWorkItemLink, false);
      }

      if(updateCtx.ChangedCollection == CacheWorkItemLinkCollection.Child) {
        ChangeWorkItemIndexWithEvents(updateCtx.ReferencedWorkItem.UniqueId, () =>
          _workItemIndex.UpdateHierarchyAdd(updateCtx.ReferencedWorkItem.UniqueId));
      }
      else {
        ChangeWorkItemIndexWithEvents(updateCtx.CurrentWorkItem.UniqueId, () =>
          _workItemIndex.UpdateHierarchyAdd(updateCtx.CurrentWorkItem.UniqueId));
      }
    }

    private void RemoveExistingWorkItemParentLink(UpdateContext updateCtx, Action<CacheWorkItemLink> removeActionOnCurrentCollection, Action<CacheWorkItemLink> removeActionOnReferencedCollection) {
      switch (updateCtx.ChangedCollection) {
        case CacheWorkItemLinkCollection.Child:
          RemoveWorkItemLinkIfAvailable(updateCtx.CurrentWorkItemLink, updateCtx.ReferencedWorkItemLinkCollection, removeActionOnReferencedCollection);
          break;
        default:
          RemoveWorkItemLinkIfAvailable(updateCtx.CurrentWorkItemLink, updateCtx.ReferencedWorkItemLinkCollection, removeActionOnReferencedCollection);
          break;
      }
    }

    /// <summary>
    /// Only the first available entry is checked. It is removed unless it is the very link about to
    /// be mirrored, so adding the same link again leaves it in place.
    /// </summary>
    private void RemoveWorkItemLinkIfAvailable(CacheWorkItemLink currentWorkItemLink, CacheElementList<CacheWorkItemLink> listToModify, Action<CacheWorkItemLink> removeAction) {
      var item = listToModify.FirstAvailable();
      if(item != null) {
        if(item != currentWorkItemLink) {
          removeAction(item);
        }
      }
    }

    /// <summary>
    /// Resolves both ends of a changed link once, so the add and remove handlers can update the
    /// opposite collection on the related item.
    /// </summary>
    private class UpdateContext {
      internal CacheWorkItemLinkCollection ChangedCollection { get; private set; }
      internal CacheWorkItemLink ReferencedWorkItemLink { get; private set; }
      internal CacheElementList<CacheWorkItemLink> ReferencedWorkItemLinkCollection { get; private set; }
      internal CacheWorkItem ReferencedWorkItem { get; private set; }
      internal CacheWorkItemLink CurrentWorkItemLink { get; private set; }
      internal CacheWorkItem CurrentWorkItem { get; private set; }
      internal CacheElementList<CacheWorkItemLink> CurrentWorkItemLinkCollection { get; private set; }

      /// <summary>
      /// For example, when B is added to A's ChildLinks, ReferencedWorkItem is B, the referenced
      /// collection is B.ParentLinks, and CurrentWorkItemLink is a new link pointing at A. The
      /// related unique id must be in the index, or the indexer lookup below fails.
      /// </summary>
      internal UpdateContext(CacheWorkItemStore store, CacheWorkItem currentWorkItem, CacheWorkItemLinkChangedEventArgs changeArgs) {
        ChangedCollection = changeArgs.Collection;
        ReferencedWorkItem = store._workItemIndex[changeArgs.InnerEvent.Bucket.Element.RelatedUnqiueId].Element;
        // The related item receives the mirror in the opposite kind of list: a changed child list
        // updates its ParentLinks, and a changed parent list updates its ChildLinks.
        ReferencedWorkItemLinkCollection = (ChangedCollection == CacheWorkItemLinkCollection.Child) ? ReferencedWorkItem.ParentLinks : ReferencedWorkItem.ChildLinks;
        ReferencedWorkItemLink = store._ownerProject.OwnerContext.ElementFactory.CreateWorkItemLink(ReferencedWorkItem.Id, ReferencedWorkItem.UniqueId);

        CurrentWorkItem = currentWorkItem;
        // The current item's own collection is the opposite kind to the one that changed.
        CurrentWorkItemLinkCollection = (ChangedCollection == CacheWorkItemLinkCollection.Child) ? CurrentWorkItem.ParentLinks : CurrentWorkItem.ChildLinks;
        // A new link built from A's current Id and UniqueId. This is the link added to, or removed
        // from, the referenced collection.
        CurrentWorkItemLink = store._ownerProject.OwnerContext.ElementFactory.CreateWorkItemLink(CurrentWorkItem.Id, CurrentWorkItem.UniqueId);
      }
    }

  }

}
