using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Data;
using ScrumTable.Common.Excel.OpenXmlSdk;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;
using ScrumTable.DL.Data.Excel.Properties;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Services;
using ScrumTable.DL.Data.Excel.Services.Excel;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Excel.Services
{
    /// <summary>
    /// A data save process handles the saving of cache data model changes.
    /// </summary>
    internal class DataSaveProcess
    {
        /// <summary>
        /// A description pattern for attachments being copied into the local file system.
        /// </summary>
        private const string AttachmentFileNamePattern = "{0}_{1}";
        /// <summary>
        /// Name of the local folder where attachments are stored.
        /// </summary>
        private const string AssetsFolder = "Assets";

        /// <summary>
        /// Excel changes
        /// </summary>
        private readonly CacheDataChanges _changes;

        /// <summary>
        /// The actual data context being used.
        /// </summary>
        private readonly AsyncDataContextInfo _dataContext;

        /// <summary>
        /// A context for a single work item being stored.
        /// </summary>
        private class WorkItemSaveContext
        {
            /// <summary>
            /// Work item being stored.
            /// </summary>
            internal CacheWorkItem WorkItem { get; private set; }
            /// <summary>
            /// Associated work item row.
            /// </summary>
            internal DataRow WorkItemRow { get; private set; }
            /// <summary>
            /// Work item referenmce id.
            /// </summary>
            internal string WorkItemRefId { get; private set; }

            /// <summary>
            /// The cache sheet associated with the work item being stored
            /// </summary>
            internal SheetSchemaMapping ExcelSheetMapping { get; private set; }

            /// <summary>
            /// A context for a single workItem being stored
            /// </summary>
            /// <param name="excelSheetMapping">The sheet mapping for the work item type.</param>
            /// <param name="workItem">Cached work item object.</param>
            /// <param name="workItemRow">Corresponding sheet data row for the work time in store.</param>
            /// <param name="workItemRefId">Reference ID of the work item row.</param>
            internal WorkItemSaveContext(SheetSchemaMapping excelSheetMapping, CacheWorkItem workItem, DataRow workItemRow, string workItemRefId)
            {
                // The ref ID must be non-empty because it is written as the row's ref column and
                // as the parent reference of children and attachments.
                PreCondition.AssertNotNull(excelSheetMapping, "excelSheetMapping");
                PreCondition.AssertNotNull(workItem, "workItem");
                PreCondition.AssertNotNull(workItemRow, "workItemRow");
                PreCondition.AssertNotNullOrEmpty(workItemRefId, "workItemRefId");

                ExcelSheetMapping = excelSheetMapping;
                WorkItem = workItem;
                WorkItemRow = workItemRow;
                WorkItemRefId = workItemRefId;
            }
        }

        /// <summary>
        /// Defines meta data for schema mapping of work items
        /// </summary>
        private class WorkItemTypeSheetMeta
        {
            /// <summary>
            /// Provides the work item type
            /// </summary>
            internal CacheWorkItemType Type { get; set; }

            /// <summary>
            /// Provides the associated sheet
            /// </summary>
            internal SheetSchemaMapping Worksheet { get; set; }
        }

        /// <summary>
        /// A combination of a work item in cache and the corresponding sheet
        /// </summary>
        private class WorkItemSheetMeta
        {
            /// <summary>
            /// The work item type in cache 
            /// </summary>
            internal CacheWorkItemType Type { get; set; }

            /// <summary>
            /// The corresponding excel sheet row
            /// </summary>
            internal DataRow Data { get; set; }
        }

        /// <summary>
        /// Creates a new instance of DataSaveProcess.
        /// </summary>
        /// <param name="dataContext">A valid context to data schema</param>
        /// <param name="changes">A valid reference to the Cache data model.</param>
        internal DataSaveProcess(AsyncDataContextInfo dataContext, CacheDataChanges changes)
        {
            PreCondition.AssertNotNull(dataContext, "dataContext");
            PreCondition.AssertNotNull(changes, "changes");

            _dataContext = dataContext;
            _changes = changes;
        }

        /// <summary>
        /// Synchronizes the cached data events with the Excel data file.
        /// </summary>
        internal void SyncChanges()
        {
            // Save errors are caught, logged and attached to the changes rather than rethrown, so
            // callers learn of a failure only through the change states.
            Exception saveExc = null;
            // With no changed elements nothing is written, yet the changes are still marked as
            // saved below.
            if (_changes.ChangedElementCount > 0)
            {
                try
                {
                    StoreExcelData();
                }
                catch (Exception e)
                {
                    saveExc = e;
                    Logger<DataSaveProcess>.Error(Resources.ExcDataSvProcFailed, e);
                }
            }

            if (saveExc == null)
            {
                // Dirty flags are cleared only on success. On failure they stay set, so the
                // changes are still dirty on the next sync.
                _changes.RemoveDirtyFlags();
                _changes.MarkChangesAs(CacheSavePairState.Saved);
                return;
            }

            _changes.MarkChangesAsError(saveExc);
        }

        /// <summary>
        /// Stores the Excel data.
        /// </summary>
        private void StoreExcelData()
        {
            // A fresh mapper over the workbook file is built per save. Attachment files are copied
            // into the assets folder while work items are stored, before Save runs.
            WorkbookMapper excelWorkbookMapper = new WorkbookMapper(new OpenXmlWorkbookSerializer(_dataContext.ConnectionMoniker), _dataContext.Schema);

            // Iterations go first. The work item iteration column is built from the cached
            // iteration ID and name, not looked up in the sheet.
            StoreIterations(excelWorkbookMapper);
            StoreWorkItems(excelWorkbookMapper);

            excelWorkbookMapper.Save();
        }

        /// <summary>
        /// Iterates over the changed iterations stored in the cache
        /// and updates associated rows in data file.
        /// </summary>
        /// <param name="excelWorkbookMapper">Associated excel workbook handler</param>
        private void StoreIterations(WorkbookMapper excelWorkbookMapper)
        {
            // A workbook without an iterations sheet silently drops iteration changes.
            if (!excelWorkbookMapper.IterationsSheet.IsContained)
            {
                return;
            }

            foreach (KeyValuePair<string, CacheElementListEntryBucket<CacheIteration>> pair in _changes.ChangedIterations)
            {
                int id = pair.Value.Element.Id;
                string name = pair.Value.Element.Name;

                // The ID is replaced when no row with it exists, including -1. The ref ID must be
                // built from the ID after this call.
                DataRow existingRow = excelWorkbookMapper.IterationsSheet.GetOrCreateDataRow(ref id);
                pair.Value.Element.AssignId(id);
                string refId = RefIdConverter.ToRefId(id, name);
                existingRow.SetColumnValue(
                    excelWorkbookMapper.GetRefIdFieldName(_dataContext.Schema.IterationSchema),
                    refId);
                existingRow.SetColumnValue(_dataContext.Schema.IterationSchema.EndTime.SchemaMappedName, pair.Value.Element.EndTime);
                existingRow.SetColumnValue(_dataContext.Schema.IterationSchema.StartTime.SchemaMappedName, pair.Value.Element.StartTime);
            }
        }

        /// <summary>
        /// Iterates over the changed work items stored in the cache
        /// and updates associated rows in data file
        /// </summary>
        /// <param name="excelWorkbookMapper">Associated excel workbook handler</param>
        private void StoreWorkItems(WorkbookMapper excelWorkbookMapper)
        {
            // store which how work items are mapped into which excel sheets
            IDictionary<string, WorkItemTypeSheetMeta> scheetMappings =
                _changes.Project.WorkItemTypes.ConvertIf(
                wiType => excelWorkbookMapper.GetWorkItemSheetMapping(wiType.Name) != null,
                wiType => new KeyValuePair<string, WorkItemTypeSheetMeta>(wiType.Name, new WorkItemTypeSheetMeta { Type = wiType, Worksheet = excelWorkbookMapper.GetWorkItemSheetMapping(wiType.Name) }));

            // local dictionary for changed work items including all the new ones
            var localWorkItemStore = CreateOrRetrieveWorkItems(scheetMappings);
            // Must run after CreateOrRetrieveWorkItems, which assigns the new IDs, and before
            // links are written, because link resolution goes by RelatedId.
            FillIdsIntoCacheTree(localWorkItemStore);

            StoreWorkItemValues(excelWorkbookMapper, localWorkItemStore);

            // Runs after all values are stored because parent references read the related row's
            // name column to build its ref ID.
            EstablishLinksToReferencedElements(excelWorkbookMapper, scheetMappings, localWorkItemStore);
        }

        /// <summary>
        /// Fills the new IDs that have been defined during save process
        /// into the hierarchical model of all work item links.
        /// </summary>
        /// <param name="localWorkItemStore">Dictionary containing the new IDs to be filled into the model.</param>
        private void FillIdsIntoCacheTree(IDictionary<string, WorkItemSaveContext> localWorkItemStore)
        {
            // change items in cache for work item that were added, because here we support parent-children relationship as hierarchy
            foreach (var changedWi in _changes.ChangedWorkItems)
            {
                // Items whose type has no sheet are not in the store and keep their ID, but their
                // links are still updated.
                if (localWorkItemStore.ContainsKey(changedWi.Value.Element.UniqueId))
                {
                    changedWi.Value.Element.AssignId(localWorkItemStore[changedWi.Value.Element.UniqueId].WorkItem.Id);
                }

                FillIdsIntoCacheLinkTree(localWorkItemStore, changedWi.Value.Element.ChildLinks);
                FillIdsIntoCacheLinkTree(localWorkItemStore, changedWi.Value.Element.ParentLinks);
            }
        }

        /// <summary>
        /// Fills the new IDs that have been defined during save process
        /// into the work item links.
        /// </summary>
        /// <param name="localWorkItemStore">Dictionary containing the new IDs to be filled into the model.</param>
        /// <param name="relationLinks">Collection of links.</param>
        private void FillIdsIntoCacheLinkTree(IDictionary<string, WorkItemSaveContext> localWorkItemStore, CacheElementList<CacheWorkItemLink> relationLinks)
        {
            foreach(var relatedLink in relationLinks)
            {
                // Links to items outside this save keep their current RelatedId.
                if (localWorkItemStore.ContainsKey(relatedLink.RelatedUnqiueId))
                {
                    relatedLink.RelatedId = localWorkItemStore[relatedLink.RelatedUnqiueId].WorkItem.Id;
                }
            }
        }

        /// <summary>
        /// Creates objects for changes that only have a unique cache ID yet
        /// or retrieves rows for updating changes.
        /// </summary>
        /// <param name="scheetMappings">A mapping of schapes</param>
        /// <returns>A dictionary with work items that have been retrieved in conversion process with additional information related to the sheet schema structure</returns>
        private IDictionary<string, WorkItemSaveContext> CreateOrRetrieveWorkItems(
            IDictionary<string, WorkItemTypeSheetMeta> scheetMappings)
        {
            var ret = new Dictionary<string, WorkItemSaveContext>();

            foreach (KeyValuePair<ValueChain<string>, CacheElementListEntryBucket<CacheWorkItem>> pair in _changes.ChangedWorkItems)
            {
                string schemaName = pair.Value.Element.Type.Name;

                // Work items of a type without a mapped sheet are skipped without error.
                if (scheetMappings.ContainsKey(schemaName))
                {
                    var changedWi = pair.Value.Element;

                    // id is integer, but value can be empty!
                    int id = changedWi.Id;

                    // A missing row or an unset ID produces a new row with a fresh ID. AssignId
                    // then writes that ID back to the cache item.
                    DataRow existingRow = scheetMappings[schemaName].Worksheet.GetOrCreateDataRow(ref id);
                    changedWi.AssignId(id);

                    // Keyed by cache unique ID, so a second entry with the same unique ID replaces
                    // the first.
                    ret[changedWi.UniqueId] = new WorkItemSaveContext(scheetMappings[schemaName].Worksheet, changedWi, existingRow, RefIdConverter.ToRefId(id, changedWi.Name));
                }
            }

            return ret;
        }

        /// <summary>
        /// Store work items attributes in excel representation
        /// </summary>
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="localWorkItemStore">A dictionary with modified work items to be stored in excel sheets</param>
        private void StoreWorkItemValues(WorkbookMapper excelWorkbookMapper, IDictionary<string, WorkItemSaveContext> localWorkItemStore)
        {
            // store the required changes now
            foreach (KeyValuePair<string, WorkItemSaveContext> pair in localWorkItemStore)
            {
                StoreWorkItem(excelWorkbookMapper, pair.Value);
            }
        }

        /// <summary>
        /// Store work items attributes in excel representation
        /// </summary>
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="context">A wrapper object for information to be stored in excel sheets</param>
        private void StoreWorkItem(WorkbookMapper excelWorkbookMapper, WorkItemSaveContext context)
        {
            context.WorkItemRow.SetColumnValue(excelWorkbookMapper.GetRefIdFieldName(context.ExcelSheetMapping.Schema), context.WorkItemRefId);
            context.WorkItemRow.SetColumnValue(context.WorkItem.Type.NameField.Schema.SchemaMappedName, context.WorkItem.Name);
            context.WorkItemRow.SetColumnValue(context.WorkItem.Type.DescriptionField.Schema.SchemaMappedName, context.WorkItem.Description);
            // A state equal to the type default is written with the default marker, e.g. "Active"
            // becomes "Active*", so reading can recognise it as the default.
            context.WorkItemRow.SetColumnValue(context.WorkItem.Type.StateField.Schema.SchemaMappedName,
                object.Equals(context.WorkItem.Type.StateField.DefaultValue,context.WorkItem.State) ?
                    SheetValueDefinition.ToDefaultValue(context.WorkItem.State) : context.WorkItem.State);
            // An unassigned item writes null and clears the member column.
            context.WorkItemRow.SetColumnValue(context.WorkItem.Type.MemberIdField.Schema.SchemaMappedName,
                context.WorkItem.AssignedMember);
            context.WorkItemRow.SetColumnValue(excelWorkbookMapper.GetIterationIdFieldName(context.WorkItem.Type.Schema),
                (context.WorkItem.Iteration != null) ? RefIdConverter.ToRefId(context.WorkItem.Iteration.Id, context.WorkItem.Iteration.Name) : null);
            FillDynamicWorkItemValues(context);
        }

        /// <summary>
        /// Fills the dynamic values of a work item into data row.
        /// </summary>
        /// <param name="source">Workitem save context</param>
        private void FillDynamicWorkItemValues(WorkItemSaveContext source)
        {
            foreach (ICacheTrackedDictionaryBucket bucket in source.WorkItem.ChangedValues)
            {
                SaveValue(source, bucket);
            }
        }

        /// <summary>
        /// Saves the changed value into data set/row.
        /// </summary>
        /// <param name="source">Workitem save context</param>
        /// <param name="changedValueBucket">Bucket with changed value.</param>
        private void SaveValue(WorkItemSaveContext source, ICacheTrackedDictionaryBucket changedValueBucket)
        {
            // Changed values whose back-end ID has no field definition on the type are dropped.
            CacheFieldDefinition fieldDef = source.WorkItem.Type.TryGetFieldByBackEndId(changedValueBucket.Name);
            if (fieldDef != null)
            {
                source.WorkItemRow.SetColumnValue(fieldDef.Schema.SchemaMappedName, changedValueBucket.Value);
            }
        }

        /// <summary>
        /// By the means of backend IDs this method creates the link relationships stored in excel file
        /// </summary>
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="scheetMappings">The schema mapping for work item sheets</param>
        /// <param name="localWorkItemStore">Dictionary containing the new IDs to be filled into the model.</param>
        private void EstablishLinksToReferencedElements(
            WorkbookMapper excelWorkbookMapper,
            IDictionary<string, WorkItemTypeSheetMeta> scheetMappings,
            IDictionary<string, WorkItemSaveContext> localWorkItemStore)
        {
            // might happen that a work item was the child of a different one
            // retrieve all rows for this task and then update the related id link
            foreach (WorkItemSaveContext context in localWorkItemStore.Values)
            {
                // Order per item: own parent column, then children's parent columns, then
                // attachments.
                EstablishParentWorkItemLink(excelWorkbookMapper, scheetMappings, context);
                RepairChildWorkItemLinks(excelWorkbookMapper, scheetMappings, context);
                StoreWorkItemAttachments(excelWorkbookMapper, context);
            }
        }

        /// <summary>
        /// Stores the work item attachments in excel sheet.
        /// </summary>
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="context">A wrapper object for information to be stored in excel sheets</param>
        private void StoreWorkItemAttachments(WorkbookMapper excelWorkbookMapper, WorkItemSaveContext context)
        {
            // Without an attachments sheet, attachments keep their cache IDs and nothing is
            // written.
            if (!excelWorkbookMapper.AttachmentsSheet.IsContained)
            {
                return;
            }

            foreach (CacheAttachment attachment in context.WorkItem.Attachments)
            {
                int id = attachment.Id;
                DataRow row = excelWorkbookMapper.AttachmentsSheet.GetOrCreateDataRow(ref id);

                // must set the used ID at the cache attachment
                attachment.AssignId(id);

                // The parent reference is rewritten for every attachment, not only for dirty ones.
                row.SetColumnValue(excelWorkbookMapper.GetParentIdFieldName(excelWorkbookMapper.AttachmentsSheet.Schema), context.WorkItemRefId);

                // make new local copy if this attachment is new
                if (attachment.IsDirty)
                {
                    // The copy is named from the attachment ID, so AssignId above must run first.
                    Uri fileUri = GetAttachmentFilePath(attachment);
                    row.SetColumnValue(_dataContext.Schema.AttachmentSchema.Name.SchemaMappedName, attachment.Name);
                    row.SetColumnValue(_dataContext.Schema.AttachmentSchema.Description.SchemaMappedName, attachment.Description);
                    // URI itself is never stored at XML file
                    if (fileUri != null)
                    {
                        row.SetColumnValue(_dataContext.Schema.AttachmentSchema.Uri.SchemaMappedName, fileUri.ToLocalPath(), fileUri);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the file path of an attachment.
        /// </summary>
        /// <param name="atta">An attachment.</param>
        /// <returns>File System path.</returns>
        private Uri GetAttachmentFilePath(CacheAttachment atta)
        {
            Uri ret = null;
            if (atta.Uri != null)
            {
                // Only an existing source file is copied. Otherwise the method returns null.
                FileInfo fiOrig = new FileInfo(atta.Uri.ToLocalPath());

                if (fiOrig.Exists)
                {
                    // copy the file into a local directory Assets if necessary

                    string directoryOfDataFile = Path.GetDirectoryName(_dataContext.ConnectionMoniker);
                    // The assets folder sits next to the workbook file.
                    DirectoryInfo diAssets = new DirectoryInfo(Path.Combine(directoryOfDataFile, AssetsFolder));

                    DirectoryUtil.EnsureExists(diAssets);

                    // The name follows "{id}_{name}" and is made a valid file name of at most 255
                    // characters, e.g. ID 12 and "spec.docx" give "12_spec.docx".
                    string fileName = Path.Combine(diAssets.FullName,
                        String.Format(AttachmentFileNamePattern, atta.Id, atta.Name).ToValidFileName(255));
                    // Overwrites an earlier copy with the same ID and name.
                    fiOrig.CopyTo(fileName, true);

                    // use relative path in data file and store absolute at cache attachment     
                    ret = new Uri(fileName.Substring(directoryOfDataFile.Length + 1, fileName.Length - directoryOfDataFile.Length - 1), UriKind.RelativeOrAbsolute);
                }
            }
            // Null, or the path relative to the workbook folder, e.g. "Assets\12_spec.docx".
            return ret;
        }

        /// <summary>
        /// Processes all child links of a work item into parent values that are stored
        /// excel work item sheets.
        /// </summary>
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="scheetMappings">The schema mapping for work item sheets</param>
        /// <param name="context">A wrapper object for information to be stored in excel sheets</param>
        private void RepairChildWorkItemLinks(WorkbookMapper excelWorkbookMapper, IDictionary<string, WorkItemTypeSheetMeta> scheetMappings, WorkItemSaveContext context)
        {
            // all child link work items might exist, but as we have an ID now, we need to link them
            foreach (CacheWorkItemLink child in context.WorkItem.ChildLinks)
            {
                // Children are looked up in every work item sheet. A child not found in any sheet
                // is skipped.
                var relatedWiRow = GetRelatedWorkItemRow(scheetMappings, child.RelatedId);
                if (relatedWiRow != null)
                {
                    // update the parent link at the child with the row id of our current row
                    relatedWiRow.Data.SetColumnValue(
                        excelWorkbookMapper.GetParentIdFieldName(relatedWiRow.Type.Schema),
                        context.WorkItemRefId);
                }
            }
        }

        /// <summary>
        /// Gets the parent work item link of a work item and stores the related
        /// row id in case that one is found.
        /// </summary>        
        /// <param name="excelWorkbookMapper">An excel schema mapping instance</param>
        /// <param name="scheetMappings">The schema mapping for work item sheets</param>
        /// <param name="context">A wrapper object for information to be stored in excel sheets</param>
        private void EstablishParentWorkItemLink(WorkbookMapper excelWorkbookMapper, IDictionary<string, WorkItemTypeSheetMeta> scheetMappings, WorkItemSaveContext context)
        {
            // An empty field name means the type has no parent column, so nothing is written.
            string parentRefKey = excelWorkbookMapper.GetParentIdFieldName(context.WorkItem.Type.Schema);

            // if the key is not found, we don't have a link but that is okay
            if (!string.IsNullOrEmpty(parentRefKey))
            {
                if (context.WorkItem.ParentLink == null)
                {
                    // A removed parent link clears the column.
                    context.WorkItemRow.SetColumnValue(parentRefKey, null);
                }
                else
                {
                    context.WorkItemRow.SetColumnValue(parentRefKey,
                        GetRelatedWorkItemRef(scheetMappings, context.WorkItem.ParentLink.RelatedId));
                }
            }
        }

        /// <summary>
        /// Providing a work item ID this method retrieves the row info (RefId) associated
        /// to the given workItem ID.
        /// </summary>
        /// <param name="scheetMappings">The schema mapping for work item sheets</param>
        /// <param name="workItemId">A work item ID.</param>
        /// <returns>The work item RefId or workItemId as string in case of missing RefId.</returns>
        private string GetRelatedWorkItemRef(IDictionary<string, WorkItemTypeSheetMeta> scheetMappings, int workItemId)
        {
            WorkItemSheetMeta relatedRow = GetRelatedWorkItemRow(scheetMappings, workItemId);
            if (relatedRow != null)
            {
                // The ref ID combines the ID with the related row's name column, or an empty name
                // if that column has no value.
                return RefIdConverter.ToRefId(workItemId, relatedRow.Data.GetColumnValue(relatedRow.Type.NameField.Schema.SchemaMappedName, string.Empty));
            }
            // Falls back to the plain ID text when no sheet holds the row.
            return workItemId.ConvertToString();
        }

        /// <summary>
        /// Gets the foreign key associated to a parent work item.
        /// </summary>
        /// <param name="scheetMappings">The schema mapping for work item sheets</param>
        /// <param name="rowId">A work item ID.</param>
        /// <returns>Data row if found else NULL.</returns>
        private WorkItemSheetMeta GetRelatedWorkItemRow(IDictionary<string, WorkItemTypeSheetMeta> scheetMappings, int rowId)
        {
            DataRow retrievedRow;

            // search current type, then all other types as well... 
            foreach (var scheetMapping in scheetMappings.Values)
            {
                // The first sheet in dictionary enumeration order that has the ID wins. If an ID
                // exists in several sheets, the result depends on that order.
                if (scheetMapping.Worksheet.TryGetById(rowId, out retrievedRow))
                {
                    return new WorkItemSheetMeta{Data = retrievedRow, Type = scheetMapping.Type};
                }
            }
            return null;
        }
    }
}
