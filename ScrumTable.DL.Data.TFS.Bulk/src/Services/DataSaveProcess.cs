/*
 * Pushes locally cached iteration and work item changes to a Team Foundation Server, then reloads
 * the server's work items into the same change set. SyncChanges opens one connection and runs
 * iterations first, then work items; each stage catches its own exceptions, so a failure in one
 * still lets the other run. Work item saving goes in stages: create new items to get server IDs,
 * copy those IDs into the cache tree and identity store, fetch the changed existing items, write
 * their values, links, settings and attachments, and save in a batch. Per-item errors are
 * collected in WorkItemSaveContext objects and are later copied onto the matching save pairs in
 * the change set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Security;
using ScrumTable.Common.Text;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling;
using ScrumTable.DL.Data.TFS.Bulk.Services.Utils;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;

using CommonUriUtil = ScrumTable.Common.UriUtil;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    /// <summary>
    /// Wrapper class for the functionality that saves back changes
    /// from the local cache to the TFS.
    /// </summary>
    internal class DataSaveProcess
    {
	#region Type WorkItemSaveContext

	/// <summary>
	/// Util class that holds everything belonging to the save process of one
	/// given WorkItem.
	/// </summary>
	private class WorkItemSaveContext
	{
	    /// <summary>
	    /// Error flag set explicitly by HandleSaveError, kept apart from the collected Errors list.
	    /// </summary>
	    private bool _hasErrors;

	    internal WorkItem WorkItem { get; private set; }
	    internal CacheElementListEntryBucket<CacheWorkItem> CacheBucket { get; private set;}
	    internal SaveTraceErrorProvider SaveTrace { get; private set; }
	    internal IList<CacheSaveError> Errors { get; private set; }

	    /// <summary>
	    /// True if any error was collected or the flag was set. Setting it to false does not clear
	    /// it while Errors still holds entries.
	    /// </summary>
	    internal bool HasError
	    {
		get { return Errors.Count > 0 || _hasErrors; }
		set { _hasErrors = value; }
	    }

	    internal WorkItemSaveContext(WorkItem workItem, CacheElementListEntryBucket<CacheWorkItem> bucket)
	    {
		PreCondition.AssertNotNull(workItem, "workItem");
		PreCondition.AssertNotNull(bucket, "bucket");

		WorkItem = workItem;
		CacheBucket = bucket;
	        Errors = new List<CacheSaveError>();

	        // The trace provider gets both the server work item and the cached element, so
	        // DumpSaveErrorData can record both sides when a save fails.
	        SaveTrace = new SaveTraceErrorProvider(workItem, bucket.Element);
	    }
	}

	#endregion

	private readonly CacheDataChanges _changes;
        private readonly CacheIdentityStore _identities;
        private readonly ConnectionInformationManager _connectionCtx;
        private readonly Uri _backEndServerUri;
        private readonly WorkItemDataLoader _workItemDataImporter;

        internal DataSaveProcess(ConnectionInformationManager connectionCtx, Uri backEndServerUri, CacheDataChanges changes)
        {
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");
            PreCondition.AssertNotNull(backEndServerUri, "backEndServerUri");
            PreCondition.AssertNotNull(changes, "changes");
            _connectionCtx = connectionCtx;
            _backEndServerUri = backEndServerUri;
            _changes = changes;
            // A writeable copy of the identities is used for the whole run. The importer's element
            // factory shares this store and the change set's ID generator, so work items it loads
            // resolve against the identities written here.
            _identities = changes.Identities.ToWriteable();
            _workItemDataImporter = new WorkItemDataLoader(
                new CacheIdentityElementFactory(_identities, changes.IdentitiesIdGenerator));
        }

        #region Internal methods
	/// <summary>
        /// The all embracing method one should call to get the changes
        /// synced with the TFS.
        /// If the connection is unavailable, an <see cref="InvalidOperationException"/> is raised.
        /// </summary>
        internal void SyncChanges()
        {
            // The using block disposes the connection after both sync stages, even if one of them
            // throws.
            using (TfsServerWrapper tfsContext = new TfsConnector(_connectionCtx.Selected, _backEndServerUri).Connect())
            {
                if (!tfsContext.EnsureConnected())
                {
                    throw new InvalidOperationException(Resources.ExcCacheConnectionUnavailable);
                }

                // Iterations are saved before work items, because work items refer to iterations
                // through their IterationId.
                TrySyncIterations(tfsContext);

                TrySyncWorkItems(tfsContext);
            }
        }

        #endregion

        #region Private synch methods for iterations

	private void TrySyncIterations(TfsServerWrapper tfsContext) {
	    // Any exception marks the whole change set as failed and is logged, but it is not
	    // rethrown, so the work item stage still runs.
	    try {
	        this.SyncIterations(tfsContext);
	    } catch (Exception exc) {
	        _changes.MarkChangesAsError(exc);
	        Logger<DataSaveProcess>.Error(Resources.ExcDataSaveProcItersSaveFailed, exc);
	    }
	}

	private void SyncIterations(TfsServerWrapper tfsContext) {
	    // The iteration saver is created and called only when at least one iteration changed.
	    if (_changes.ChangedIterations.Count > 0) {
	        TryStoreIterations(tfsContext);
	    }
	}

	private void TryStoreIterations(TfsServerWrapper tfsContext) {
	    // The saver implementation is chosen from the project's iteration schema.
	    IterationSaverBase iterationSaver =
		IterationHandlingFactory.CreateIterationSaver(_changes.Project.OwnerContext.Schema.IterationSchema);
	    iterationSaver.SaveIterationData(tfsContext, _changes);
	}

	#endregion

        #region Private synch methods for workitems

	private void TrySyncWorkItems(TfsServerWrapper tfsContext) {
	    // As with iterations, failures are logged and recorded on the change set instead of being
	    // rethrown to SyncChanges.
	    try {
	        this.SyncWorkItems(tfsContext);
	    } catch (Exception exc) {
	        _changes.MarkChangesAsError(exc);
	        Logger<DataSaveProcess>.Error(Resources.ExcDataSaveProcWorkItemsSaveFailed, exc);
	    }
	}

	private void SyncWorkItems(TfsServerWrapper tfsContext)
        {
	    IDictionary<int, WorkItemSaveContext> loadedSaveContexts = null;
	    // loadedSaveContexts stays null when nothing changed locally, and the helpers that receive
	    // it check for null.
	    if (0 < _changes.ChangedWorkItems.Count) {
	        loadedSaveContexts = this.StoreWorkItemChanges(tfsContext.WorkItems);
	    }
            // Reloading from the server always runs, even when nothing changed locally or creation
            // failed. In those cases loadedSaveContexts is null or holds failed new items only under
            // keys that no server ID matches.
            SyncWorkItemsBackFromTfs(tfsContext.WorkItems, loadedSaveContexts);
            // Runs after the reload, which may have added identities for newly created or
            // server-side items that links still need to resolve.
            SyncUniqueIdsIntoTree();
	    ReportErrorsToSavePairs(loadedSaveContexts);
        }

	private IDictionary<int, WorkItemSaveContext> StoreWorkItemChanges(WorkItemStore store) {
	    IDictionary<int, WorkItemSaveContext> toUpdate = new Dictionary<int,WorkItemSaveContext>();

	    // Existing items are updated only if every new item was created. Otherwise toUpdate holds
	    // just the failed new items, kept for error reporting.
	    if (this.CreateNewTfsWorkItems(store, toUpdate))
	    {
                this.RetrieveWorkItemsFromTfs(store, toUpdate);

                // A copy is passed on because HandleSaveError removes failing items from the
                // dictionary it is given. SetSavedFlag then marks only the survivors as Saved,
                // while toUpdate keeps every context for the reload and for error reporting.
                var workItemsToUpdate = new Dictionary<int, WorkItemSaveContext>(toUpdate);
                UpdateTfsWorkItems(store, workItemsToUpdate);

                SetSavedFlag(workItemsToUpdate.Values);
	    }
	    return toUpdate;
	}

	private void RetrieveWorkItemsFromTfs(WorkItemStore store,
	    IDictionary<int, WorkItemSaveContext> localWorkItemStore) {
	    IDictionary<int, CacheElementListEntryBucket<CacheWorkItem>> toRetrieve =
		new Dictionary<int,CacheElementListEntryBucket<CacheWorkItem>>();
	    EnumerableUtil.ForEach(
		_changes.ChangedWorkItems,
		(KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>> wi) => {
		    // Id -1 marks an element without a server ID. Items already in the store, such as the
		    // ones just created, are skipped so they are not fetched a second time.
		    if (wi.Value.Element.Id != -1
			&& !localWorkItemStore.ContainsKey(wi.Value.Element.Id))
		    {
			toRetrieve.Add(wi.Value.Element.Id, wi.Value);
		    }
		});
	    foreach (WorkItem retrieved in GetWorkItemsFromTfs(store, toRetrieve.Keys.ToArray()))
	    {
	        // Each returned item is paired with its cache bucket by ID, so the query is expected
	        // to return only the IDs that were asked for.
	        localWorkItemStore[retrieved.Id] = new WorkItemSaveContext(retrieved, toRetrieve[retrieved.Id]);
	    }
	}

	private void UpdateTfsWorkItems(WorkItemStore store,
					IDictionary<int, WorkItemSaveContext> localWorkItemStore)
	{
	    // Temporary attachment files collected during the update are disposed in the finally
	    // block, whether the save succeeds or throws.
	    IList<TfsAttachment> tmpAttachments = new List<TfsAttachment>();
            try
	    {
	        UpdateTfsWorkItems(store, localWorkItemStore, tmpAttachments);

		// Runs after the batch save, so the server-side attachments already carry their new IDs.
		UpdateTfsAttachmentIds(localWorkItemStore);
	    }
	    finally
	    {
	        DeleteAttachments(tmpAttachments);
	    }
	}

	private void UpdateTfsAttachmentIds(IDictionary<int, WorkItemSaveContext> localWorkItemStore)
	{
	    foreach (KeyValuePair<int, WorkItemSaveContext> savePair in localWorkItemStore)
	    {
		TfsAttachmentHandler attHandler = new TfsAttachmentHandler(savePair.Value.WorkItem, _connectionCtx.Selected);

	        // is there a "dirty" attachment we saved?
	        foreach (TfsAttachment attachment in attHandler)
	        {
		    // The name of the attachment's local folder is taken as the match key. For example, a
		    // LocalPath of .../abc/report.doc gives "abc", which matches a cache attachment whose
		    // Uri file name without extension is "abc".
		    string fileNameOfSrvAttachment = attachment.LocalPath == null
			? string.Empty
			: Path.GetFileName(Path.GetDirectoryName(attachment.LocalPath));

		    if (!string.IsNullOrEmpty(fileNameOfSrvAttachment))
		    {
		        CacheElementList<CacheAttachment> att = savePair.Value.CacheBucket.Element.Attachments;
		        CacheAttachment dirtyAttachment = att.TryGetBy(
		    	    ca => Path.GetFileNameWithoutExtension(CommonUriUtil.ToLocalPath(ca.Uri)) == fileNameOfSrvAttachment);
		        if (dirtyAttachment != null)
		        {
			    // The cache attachment takes the server's attachment ID, and its identity is
			    // stored with revision -1.
			    dirtyAttachment.AssignId(attachment.Id);

			    _identities.SetByType(
				dirtyAttachment.UniqueId,
				new CacheIdentity(dirtyAttachment.UniqueId,
						       dirtyAttachment.Category,
						       attachment.Id,
						       -1));
		        }
		    }
	        }
	    }
	}

	private void UpdateTfsWorkItems(WorkItemStore store,
					IDictionary<int, WorkItemSaveContext> localWorkItemStore,
					IList<TfsAttachment> attachmentsToDispose)
	{
	    // Values are written to every WorkItem first, and then all of them are sent to the server
	    // in one TrySave call.
	    EnumerableUtil.ForEach(
		localWorkItemStore,
		(KeyValuePair<int, WorkItemSaveContext> wiscPair) => {
		    SaveWorkItem(wiscPair.Value, attachmentsToDispose);});
            TfsWorkItemStore.TrySave(
	        store,
	        EnumerableUtil.Convert<WorkItem, WorkItemSaveContext>(localWorkItemStore.Values,
				  (WorkItemSaveContext wisc) => wisc.WorkItem),
	        (Exception exc, WorkItem wi, ICollection<Field> fields) => HandleSaveError(exc, wi.Id, fields, localWorkItemStore));
	}

	/// <summary>
	/// Reports back errors that occurred on the server side when
	/// saving the data back.
	/// </summary>
	/// <param name="loadedSaveContexts"></param>
	private void ReportErrorsToSavePairs(IDictionary<int, WorkItemSaveContext> loadedSaveContexts)
	{
		// Null means no local work item changes were stored in this run.
		if (loadedSaveContexts == null)
		{
			return;
		}
		foreach (KeyValuePair<int, WorkItemSaveContext> loadedSaveContext in loadedSaveContexts)
		{
		    // Errors are copied only for contexts that failed and whose element still has a save
		    // pair. For failed new items this includes those held under negative keys.
		    if (loadedSaveContext.Value.HasError
			&& _changes.WorkItemsToSync.ContainsKey(loadedSaveContext.Value.CacheBucket.Element.UniqueId))
		    {
		        CollectionUtil.Add(
		    	_changes.WorkItemsToSync[loadedSaveContext.Value.CacheBucket.Element.UniqueId].Errors,
		    	loadedSaveContext.Value.Errors);
		    }
		}
	}

	/// <summary>
	/// Tries to identify and save the problem that occurred when saving back the WorkItem.
	/// The work item that has the error is removed from the local store.
	/// </summary>
	/// <param name="error">The error that occurred.</param>
	/// <param name="workItemId">The ID of the wi that caused the problem.</param>
	/// <param name="invalidFields">The fields causing the error.</param>
	/// <param name="localWorkItemStore">The local store of all work items in their respective save states.</param>
	private void HandleSaveError(Exception error,
				     int workItemId,
				     ICollection<Field> invalidFields,
				     IDictionary<int, WorkItemSaveContext> localWorkItemStore)
	{
	    // IDs not in the store, for example an item already removed by an earlier callback, are
	    // ignored.
	    if (!localWorkItemStore.ContainsKey(workItemId))
	    {
	        return;
	    }
	    WorkItemSaveContext errorHolder = localWorkItemStore[workItemId];
	    // Only the store passed in loses the context. The caller's original dictionary still holds
	    // it, so its errors can still be reported.
	    localWorkItemStore.Remove(workItemId);
	    HandleSaveError(error, invalidFields, errorHolder);
	}

	/// <summary>
	/// Saves information for later representation
	/// Marks flag HasError to true.
	/// </summary>
	/// <param name="error">The originating error.</param>
	/// <param name="invalidFields">The write fields causing the error.</param>
	/// <param name="saveContext">The holder for the error and save state information.</param>
	private void HandleSaveError(Exception error, ICollection<Field> invalidFields, WorkItemSaveContext saveContext)
	{
	    saveContext.SaveTrace.DumpSaveErrorData(invalidFields);
	    // One CacheSaveError is added per invalid field, holding the field's original value, the
	    // value that was tried and its converted status.
	    CollectionUtil.Add(
		saveContext.Errors,
		invalidFields,
		field => new CacheSaveError(error,
					       field.Name,
					       field.ReferenceName,
					       field.OriginalValue,
					       field.Value,
					       ErrorReasonEnumConverter.Convert(field.Status)));
	    // Set even when invalidFields is empty, so HasError still reports the failure when no
	    // field errors were collected.
	    saveContext.HasError = true;
	}

	private void SetSavedFlag(IEnumerable<WorkItemSaveContext> localWorkItemStore)
	{
	    foreach (WorkItemSaveContext successBucket in localWorkItemStore)
	    {
	        // Every context left after the update is taken as saved. Failed items were removed
	        // from this collection beforehand.
	        _changes.WorkItemsToSync[successBucket.CacheBucket.Element.UniqueId].State = CacheSavePairState.Saved;
	    }
	}

	private void SaveWorkItem(WorkItemSaveContext changedWorkItem, IList<TfsAttachment> attachments)
	{
	    // The item is opened for editing before any field, link or attachment change is applied.
	    changedWorkItem.WorkItem.PartialOpen();

	    // Only the state field is written here, ahead of links and other values. SaveValues later
	    // writes every changed value, the state field again among them.
	    SaveValue(changedWorkItem, changedWorkItem.CacheBucket.Element.Type.StateField.Schema);
	    TfsLinkHandler linkHnd = new TfsLinkHandler(changedWorkItem.WorkItem);
	    SaveChildRelations(linkHnd, changedWorkItem);
	    SaveParentRelations(linkHnd, changedWorkItem);
	    SaveSettings(changedWorkItem);
	    SaveIterationValue(changedWorkItem);

	    SaveValues(changedWorkItem);

	    if (attachments != null)
	    {
	        SaveAttachments(changedWorkItem, attachments);
	    }
	}

	private void SaveChildRelations(TfsLinkHandler destination, WorkItemSaveContext source)
	{
	    foreach (CacheElementListEntryBucket<CacheWorkItemLink> childLink in source.CacheBucket.Element.ChildLinks.ChangedBuckets)
	    {
	        // A link bucket in Changed state removes the child link on the server and a Created
	        // bucket adds it. Buckets in any other state are ignored.
	        switch (childLink.State)
	        {
	        case CacheElementListEntryState.Changed:
	    	    destination.RemoveChildLink(childLink.Element.RelatedId);
	    	    break;
	        case CacheElementListEntryState.Created:
	    	    destination.AddChildLink(childLink.Element.RelatedId);
	    	    break;
	        }
	    }
	}

	private void SaveParentRelations(TfsLinkHandler destination, WorkItemSaveContext source)
	{
	    foreach (CacheElementListEntryBucket<CacheWorkItemLink> parentLink in source.CacheBucket.Element.ParentLinks.ChangedBuckets)
	    {
	        // Same mapping as for child links: Changed removes the parent link, Created adds it.
	        switch (parentLink.State)
	        {
	        case CacheElementListEntryState.Changed:
	    	    destination.RemoveParentLink(parentLink.Element.RelatedId);
	    	    break;
	        case CacheElementListEntryState.Created:
	    	    destination.AddParentLink(parentLink.Element.RelatedId);
	    	    break;
	        }
	    }
	}

	/// <summary>
	/// A new item gets only its iteration and name before it is first saved. Its other values are
	/// written later, when it goes through SaveWorkItem.
	/// </summary>
	private void SaveInitialValues(WorkItemSaveContext source)
	{
	    SaveIterationValue(source);
	    TfsWorkItem.TrySetValue(source.WorkItem, source.CacheBucket.Element.Type.NameField.Schema, source.CacheBucket.Element.Name);
	}

	private void SaveSettings(WorkItemSaveContext source)
	{
	    IniParser parser = new IniParser();

	    // All changed settings are serialized in INI form, with each value converted to a string.
	    string settingsToWrite = parser.ToString(
		this.SaveSettingsToString(source.CacheBucket.Element.ChangedSettings),
		ValueParser.Default.ToString);

	    // Each save writes this as the item's history entry, wrapped between the begin and end
	    // resource markers.
	    source.WorkItem.History = Resources.DatSvProcSaveHistoryBegin + settingsToWrite + Resources.DatSvProcSaveHistoryEnd;
	}

	private IDictionary<string, ICollection<string>> SaveSettingsToString(IDictionary<string, ICollection<object>> input)
	{
	    // Turns each setting's value collection into strings and keeps the keys as they are.
	    return EnumerableUtil.Convert(
		input,
		valuePair => new KeyValuePair<string, ICollection<string>>(
		    valuePair.Key,
		    EnumerableUtil.Convert(
			valuePair.Value,
			data => ObjectUtil.ConvertToString(data))));
	}

	private void SaveValues(WorkItemSaveContext source)
	{
	    foreach (ICacheTrackedDictionaryBucket changedValueBucket in source.CacheBucket.Element.ChangedValues)
	    {
	        this.SaveValue(source, changedValueBucket);
	    }
	}

	private void SaveValue(WorkItemSaveContext source, SchemaBase targetSchemaElementToSave)
	{
	    // Walks all changed values but writes only the ones whose field schema matches the target
	    // schema.
	    foreach (ICacheTrackedDictionaryBucket changedValueBucket in source.CacheBucket.Element.ChangedValues)
	    {
	        this.SaveValue(source, changedValueBucket, targetSchemaElementToSave);
	    }
	}

	private void SaveValue(WorkItemSaveContext source, ICacheTrackedDictionaryBucket changedValueBucket, SchemaBase targetSchemaElementToSave = null)
	{
	    // The bucket name is looked up as the field's back-end ID. Unknown fields and
	    // schema-injected fields are never written to the server.
	    CacheFieldDefinition field = source.CacheBucket.Element.Type.TryGetFieldByBackEndId(changedValueBucket.Name);
	    if (field == null || field.IsSchemaInjected)
	    {
	        return;
	    }
	    // With no target schema, every field that passed the check above is written.
	    if (targetSchemaElementToSave != null && field.Schema != targetSchemaElementToSave)
	    {
	        return;
	    }

	    TfsWorkItem.TrySetValue(source.WorkItem, field.Schema, changedValueBucket.Value);
	}

	private void SaveAttachments(WorkItemSaveContext source, IList<TfsAttachment> attachments)
	{
	    TfsAttachmentHandler attHandler = new TfsAttachmentHandler(source.WorkItem, _connectionCtx.Selected);
	    foreach (CacheAttachment attachment in source.CacheBucket.Element.Attachments)
	    {
	        // Only dirty attachments are uploaded. Each one is copied into a temp file whose name
	        // comes from its Uri, and that file replaces the server attachment with the same ID.
	        if (attachment.IsDirty)
	        {
		    FilePoolHandle attachmentFile = FilePool
											.Default
											.CreateInTempFrom(attachment.Uri,
															  Path.GetFileNameWithoutExtension(CommonUriUtil.ToLocalPath(attachment.Uri)),
															  attachment.Name);

		    TfsAttachment newAttachment = attHandler.ReplaceAttachment(attachment.Id, Resources.DataSvProcAttaReplaceComment, attachmentFile.FullPath);
		    // The temp file handle is kept in the new attachment's property data, and the
		    // attachment goes on the list that DeleteAttachments disposes once the update ends.
		    newAttachment.PropertyData[attachment.Name] = attachmentFile;
		    attachments.Add(newAttachment);
	    }
	}
	}

	private void SaveIterationValue(WorkItemSaveContext source)
	{
	    // IterationId -1 means no iteration is assigned, and in that case the work item project's
	    // Id is used instead. For example, -1 gives the project's Id, while 17 stays 17.
	    source.WorkItem.IterationId = source.CacheBucket.Element.IterationId == -1
												? source.WorkItem.Project.Id 
												: source.CacheBucket.Element.IterationId;
	}
	
	private void DeleteAttachments(IList<TfsAttachment> attachments)
	{
	    foreach (TfsAttachment attachment in attachments)
	    {
	        attachment.Dispose();
	    }
	}

	private IList<WorkItem> GetWorkItemsFromTfs(WorkItemStore store, IEnumerable<int> idsToRetrieve)
	{
		WiqlQueryBuilder workItemsQueryById = new WiqlQueryBuilder();
		// An empty ID list leaves the builder empty, so no query is sent and an empty list is
		// returned.
		workItemsQueryById.AppendIdOrConditions(idsToRetrieve);
		if (workItemsQueryById.Length > 0)
		{
			// The query is limited to the user story, task and bug type names. The fourth argument
			// puts the literal {0} back into the text, so the second builder can insert the ID
			// conditions there.
			string workItemQuery = string.Format(Resources.QueryWorkItemsById,
				_changes.Project.UserStoryType.Schema.SchemaMappedName,
				_changes.Project.TaskType.Schema.SchemaMappedName,
				_changes.Project.BugType.Schema.SchemaMappedName,
				"{0}");

			WiqlQueryBuilder finalQuery = new WiqlQueryBuilder(workItemQuery, workItemsQueryById.ToString());

			// Supplies the project name for the query's project variable.
			IDictionary projectVar = new Hashtable { { "project", _changes.Project.Name } };
			return TfsWorkItemStore.QueryWorkItems(store, finalQuery.ToString(), projectVar);
		}
		return new List<WorkItem>(0);
	}

	/// <summary>
	/// After updating the ids (now they're normaly editable) the tree forgot to update
	/// its interna to match the ids.
	/// </summary>
	private void SyncUniqueIdsIntoTree()
	{
	    // Each link that has a RelatedId known to the identity store gets its RelatedUnqiueId
	    // refreshed. Links with unknown IDs keep their current value.
	    foreach (var wiPair in _changes.WorkItemsToSync)
	    {
	        CacheWorkItem workItem = wiPair.Value.Bucket.Element;
	        foreach (var childLink in workItem.ChildLinks)
	        {
	    	    if (_identities.ContainsKey<CacheWorkItem>(childLink.RelatedId))
	    	    {
	    	        childLink.RelatedUnqiueId = _identities.GetByType<CacheWorkItem>(childLink.RelatedId).UniqueId;
	    	    }
	        }
	        CacheWorkItemLink parent = workItem.ParentLink;
	        if (parent != null && _identities.ContainsKey<CacheWorkItem>(parent.RelatedId))
	        {
	    	workItem.ParentLink.RelatedUnqiueId = _identities.GetByType<CacheWorkItem>(parent.RelatedId).UniqueId;
	        }
	    }
	}

	private void SyncWorkItemsBackFromTfs(WorkItemStore store, IDictionary<int, WorkItemSaveContext> loadedSaveContexts)
	{
	    // get all available work items from the TFS
	    IDictionary<int, WorkItem> tfsWorkItems = GetAllWorkItemsFromTfs(store);

	    // compare their revision with my revision
	    // sync the differences as updates
	    foreach (var tfsWorkItemKvp in tfsWorkItems)
	    {
		// Server items whose type name is not one of the project's work item types are skipped.
		CacheWorkItemType wiType = _changes.Project.WorkItemTypes.TryGetByName(tfsWorkItemKvp.Value.Type.Name);
		if (wiType == null)
		{
		    continue;
		}

	        // An item is reloaded if it has no identity yet or if its server revision differs from
	        // the stored one. Matching revisions are left alone.
	        if (!_identities.ContainsKey<CacheWorkItem>(tfsWorkItemKvp.Key)
	    	|| tfsWorkItemKvp.Value.Revision != _identities.GetByType<CacheWorkItem>(tfsWorkItemKvp.Key).Revision)
	        {
	    	    // LastSaveTime moves forward to the newest ChangedDate among the reloaded items
	    	    // and never moves back.
	    	    if (tfsWorkItemKvp.Value.ChangedDate > _changes.LastSaveTime)
	    	    {
	    		_changes.LastSaveTime = tfsWorkItemKvp.Value.ChangedDate;
	    	    }
	    	    SyncWorkItemBackFromTfs(store, tfsWorkItemKvp, wiType, loadedSaveContexts);
	        }
	    }

	    // were some removed from TFS
	    //		-> compare the available IDs to identities file
	    //		-> on difference: mark the item to sync as deleted
	    foreach (ICacheIdentity identity in _identities.GetAllByType<CacheWorkItem>())
	    {
	        // An identity with a server ID that the full query did not return is taken as removed
	        // on the server. For example, identity 42 missing from the results marks its save pair
	        // Deleted.
	        if (identity.Id != -1
	    	&& !tfsWorkItems.ContainsKey(identity.Id))
	        {
	    	_changes.WorkItemsToSync[identity.UniqueId].State = CacheSavePairState.Deleted;
	        }
	    }
	}
	
	/// <summary>
	/// Syncs a work item coming from the TFS versus the Cache representation.
	/// If no corresponding Cache representation exists, it's created.
	/// </summary>
	/// <param name="store">The TFS holder for all work items available for the current user.</param>
	/// <param name="srvPair">The work item to sync with.</param>
	/// <param name="type">The cache type of the work item.</param>
	/// <param name="loadedSaveContexts">A list of previously saved work items we might need to sync.</param>
	private void SyncWorkItemBackFromTfs(WorkItemStore store,
					     KeyValuePair<int, WorkItem> srvPair,
					     CacheWorkItemType type,
					     IDictionary<int, WorkItemSaveContext> loadedSaveContexts)
	{
	    CacheSavePair<CacheElementListEntryBucket<CacheWorkItem>> workItem = null;

	    // Items saved in this run are rebuilt from the WorkItem already fetched, and items with
	    // errors are not replaced at all. Any other item is loaded by ID from the store.
	    if (loadedSaveContexts != null && loadedSaveContexts.ContainsKey(srvPair.Key))
	    {
	        WorkItemSaveContext loadedWorkItem = loadedSaveContexts[srvPair.Key];
	        if (!loadedWorkItem.HasError)
	        {
	    	    CacheWorkItem newItem = _workItemDataImporter.LoadWorkItem(loadedWorkItem.WorkItem, type);
	    	    CacheSavePairState state = CacheSavePairState.Changed;
	    	    if (_changes.WorkItemsToSync.ContainsKey(newItem.UniqueId))
	    	    {
	    	        // Keeps the state already on the pair, such as Saved from SetSavedFlag, and
	    	        // falls back to Changed only for pairs not yet present.
	    	        state = _changes.WorkItemsToSync[newItem.UniqueId].State;
	    	    }
	    	    CacheElementListEntryBucket<CacheWorkItem> bucket = new CacheElementListEntryBucket<CacheWorkItem> { Element = newItem };
						workItem = new CacheSavePair<CacheElementListEntryBucket<CacheWorkItem>>(bucket) { State = state };
	        }
	    }
	    else
	    {
	        CacheElementListEntryBucket<CacheWorkItem> bucket = new CacheElementListEntryBucket<CacheWorkItem>
	    				   {
	    						   Element = _workItemDataImporter.LoadWorkItemById(store, srvPair.Key, type)
	    				   };
						workItem = new CacheSavePair<CacheElementListEntryBucket<CacheWorkItem>>(bucket) {State = CacheSavePairState.Changed};
	    }
	    // workItem is still null only for a failed saved item. Its cached version and identity
	    // stay as they are.
	    if (workItem != null)
	    {
	        _changes.WorkItemsToSync[workItem.Bucket.Element.UniqueId] = workItem;
	    	// Storing the new revision means the next sync skips this item unless the server's
	    	// revision changes again.
	    	_identities.SetByType(workItem.Bucket.Element.UniqueId,
					  new CacheIdentity(workItem.Bucket.Element.UniqueId,
							     workItem.Bucket.Element.Category,
							     workItem.Bucket.Element.Id,
							     workItem.Bucket.Element.Revision));
	    }
	}

	private IDictionary<int, WorkItem> GetAllWorkItemsFromTfs(WorkItemStore store)
	{
	    IDictionary<int, WorkItem> tfsWorkItems = new Dictionary<int, WorkItem>();

	    IDictionary projectVar = new Hashtable { { "project", _changes.Project.Name } };
	    // Fetches every user story, task and bug of the project. If the same ID comes back twice,
	    // the later result overwrites the earlier one.
	    string allWorkItemsQuery = string.Format(Resources.QueryAllWorkItems,
												 _changes.Project.UserStoryType.Schema.SchemaMappedName,
												 _changes.Project.TaskType.Schema.SchemaMappedName,
												 _changes.Project.BugType.Schema.SchemaMappedName);
	    foreach (WorkItem tfsWorkItem in store.Query(allWorkItemsQuery, projectVar))
	    {
	        tfsWorkItems[tfsWorkItem.Id] = tfsWorkItem;
	    }
	    return tfsWorkItems;
	}
	
	private bool CreateNewTfsWorkItems(WorkItemStore store, IDictionary<int, WorkItemSaveContext> localWorkItemStore)
	{
	    IDictionary<string, WorkItemSaveContext> newWorkItems = new Dictionary<string, WorkItemSaveContext>();

	    // get new workitems (no ID)
	    foreach (var wiPair in _changes.ChangedWorkItems)
	    {
	        // Only entries that are both in Created state and have no ID are created on the
	        // server.
	        if (wiPair.Value.State == CacheElementListEntryState.Created
	    	&& !wiPair.Value.Element.HasId)
	        {
	    	    // create in TFS
	    	    Project tfsProject = store.Projects[_changes.Project.Name];
	    	    WorkItemType tfsWorkItemType = tfsProject.WorkItemTypes[wiPair.Value.Element.Type.BackEndId];
	    	    WorkItem wi = new WorkItem(tfsWorkItemType);
		    WorkItemSaveContext wisc = new WorkItemSaveContext(wi, wiPair.Value);
	    	    // The key is the top of the change set's key chain. FillIdsIntoCacheTree and
	    	    // FillIdsIntoIdentityStore look items up by this key.
	    	    newWorkItems.Add(wiPair.Key.Top, wisc);

	    	    // The item gets its iteration and name here, before the first save assigns its ID.
	    	    SaveInitialValues(wisc);
	        }
	    }

	    // save new workitems -> get ID
	    if (this.TrySaveNew(store, newWorkItems.Values))
	    {
	        // All three steps run only after a successful save, so each WorkItem.Id now holds the
	        // server-assigned ID.
	        this.FillLocalWorkItemStore(newWorkItems, localWorkItemStore);
	        this.FillIdsIntoCacheTree(newWorkItems);
	        this.FillIdsIntoIdentityStore(newWorkItems);
	        return true;
	    }

	    // Failed items are kept under negative keys, which never match a server ID, so their
	    // errors can still be reported to the save pairs.
	    int failedKey = 0;
	    foreach (WorkItemSaveContext failed in newWorkItems.Values.Where(wisc => wisc.HasError))
	    {
	        // For example, two failed items are stored under keys -1 and -2.
	        localWorkItemStore[--failedKey] = failed;
	    }

	    // Items that received a nonzero ID were stored by the batch before it failed, so they are
	    // destroyed again. The cache entries stay without IDs.
	    UndoTrySaveNew(
		store,
		newWorkItems.Where(newWorkItem => newWorkItem.Value.WorkItem.Id != 0).Select(
		    newWorkItem => newWorkItem.Value.WorkItem.Id));
	    return false;
	}

	/// <summary>
	/// Trie to undo the creation because the rest of the save failed.
	/// Has to be called when the data known to the server is not synchronous
	/// to the local cache (when we've done a first transaction towards the
	/// server).
	/// </summary>
	/// <param name="store">The TFS handler for workitems to save.</param>
	/// <param name="workItemsToSave">The list of IDs of workitems already on the server.</param>
	private void UndoTrySaveNew(WorkItemStore store, IEnumerable<int> workItemsToSave)
	{
		try
		{
			Logger<DataSaveProcess>.Warn(Resources.LogDataSaveProcCreateUndo);
		    // DestroyWorkItems is called only when there is at least one ID. Per-item failures it
		    // returns are logged, and a thrown exception is also logged rather than passed to the
		    // caller.
		    if (workItemsToSave.Count() > 0)
			{
				EnumerableUtil.ForEach(
						   store.DestroyWorkItems(workItemsToSave),
						   errorInfo => Logger<DataSaveProcess>.Error(Resources.LogDataSaveProcCreateUndo, errorInfo.Exception));
		    }
		}
		catch (Exception exc)
		{
		    Logger<DataSaveProcess>.Error(Resources.LogDataSaveProcCreateUndo, exc);
		}
	}

	private void FillLocalWorkItemStore(IDictionary<string, WorkItemSaveContext> newWorkItems,
			IDictionary<int, WorkItemSaveContext> localWorkItemStore)
	{
	    foreach (KeyValuePair<string, WorkItemSaveContext> newWorkItem in newWorkItems)
	    {
	        // Keyed by the new server ID, so RetrieveWorkItemsFromTfs skips these items and
	        // HandleSaveError can find them.
	        localWorkItemStore[newWorkItem.Value.WorkItem.Id] = newWorkItem.Value;
	    }
	}

	private void FillIdsIntoCacheTree(IDictionary<string, WorkItemSaveContext> newWorkItems)
	{
	    foreach (KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>> existingWorkItem in _changes.ChangedWorkItems)
	    {
	        // Every changed item is visited, not just new ones, because an existing item may link
	        // to a newly created item.
	        if (newWorkItems.ContainsKey(existingWorkItem.Value.Element.UniqueId))
	        {
	    	    existingWorkItem.Value.Element.AssignId(newWorkItems[existingWorkItem.Value.Element.UniqueId].WorkItem.Id);
	        }
	        FillIdsIntoCacheLinkTree(newWorkItems, existingWorkItem.Value.Element.ChildLinks);
	        FillIdsIntoCacheLinkTree(newWorkItems, existingWorkItem.Value.Element.ParentLinks);
	    }
	}

	private void FillIdsIntoCacheLinkTree(IDictionary<string, WorkItemSaveContext> newWorkItems,
					      CacheElementList<CacheWorkItemLink> relationLinks)
	{
	    foreach (CacheWorkItemLink existingWorkItemLink in relationLinks)
	    {
	        if (newWorkItems.ContainsKey(existingWorkItemLink.RelatedUnqiueId))
	        {
		    // The link keeps its unique ID and takes the related item's new server ID, so the link
		    // handlers add or remove the link by that ID.
		    existingWorkItemLink.RelatedId = newWorkItems[existingWorkItemLink.RelatedUnqiueId].WorkItem.Id;
	        }
	    }
	}

	private void FillIdsIntoIdentityStore(IDictionary<string, WorkItemSaveContext> newWorkItems)
	{
	    foreach (KeyValuePair<string, WorkItemSaveContext> newWorkItem in newWorkItems)
	    {
	        // Runs after FillIdsIntoCacheTree, so Element.Id already holds the server ID written
	        // to the identity.
	        _identities.SetByType(newWorkItem.Key,
	    		      new CacheIdentity(
	    			  newWorkItem.Value.CacheBucket.Element.UniqueId,
	    			  newWorkItem.Value.CacheBucket.Element.Category,
	    			  newWorkItem.Value.CacheBucket.Element.Id,
	    			  newWorkItem.Value.CacheBucket.Element.Revision));
	    }
	}

	private bool TrySaveNew(WorkItemStore store, IEnumerable<WorkItemSaveContext> workItemsToSave)
	{
	    bool hasError = false;
	    // Lets the error callback, which gets only the WorkItem, find its save context.
	    IDictionary<WorkItem, WorkItemSaveContext> workItemIndex =
		workItemsToSave.ToDictionary(wisc => wisc.WorkItem);

	    TfsWorkItemStore.TrySave(store,
		workItemIndex.Keys,
		(Exception exc, WorkItem wi, ICollection<Field> field) =>
		{
		    HandleSaveError(exc, field, workItemIndex[wi]);
		    // Any single failure makes the whole creation step count as failed.
		    hasError = true;
		});
	    return !hasError;
	}
	#endregion
    }
}
