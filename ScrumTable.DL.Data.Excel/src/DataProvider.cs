/*
 * Reads one Excel workbook into cache objects for a single project. LoadProjects(String) must run
 * first: it opens the workbook through a WorkbookMapper, loads members and the user story, bug and
 * task types, and creates the project when a project sheet exists. LoadProjectData then loads
 * iterations, indexes work item rows, links parents to children, groups attachments under their
 * parents, builds the work items and imports everything into the project. Rows without a name or a
 * primary key are skipped throughout. References between sheets use RefIdConverter ids, and
 * lookups fall back to the numeric key or to the referenced sheet row.
 */
namespace ScrumTable.DL.Data.Excel {

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using DL.Data.Generic;
    using DL.Data.Generic.Cache;
    using DL.Data.Excel.Services.Excel;
    using DL.Data.Schema;
    using DL.Data.Schema.ScrumTableV1;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.Common.Data;
    using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;
    using ScrumTable.Common.Security;

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP1101:PrefixLocalCallsWithThis", Justification = "Stfu")]
    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Required for compatibility with non .NET 4 environments")]
    internal class DataProvider {

        private readonly CacheContext _context;
        private readonly ScrumTableV1Schema _schema;
        /// <summary>
        /// Set by the first LoadProjectData call. Every later call skips loading entirely, whatever
        /// id chain it passes.
        /// </summary>
        private bool _dataLoaded;

        /// <summary>
        /// Yields zero or one project. It stays empty until LoadProjects has found a project sheet.
        /// </summary>
        internal IEnumerable<CacheProject> Projects {
            get {
                return Project != null 
                    ? new Enumerable<CacheProject>(new[] { Project })
                    : new Enumerable<CacheProject>(new CacheProject[0]);
            }
        }

        private CacheProject Project { get; set; }
        private ConnectionInformationManager ConnectionContext { get; set; }
        /// <summary>
        /// Assigned by LoadProjects(String). Every loading method dereferences it, so none of them
        /// may run before that call.
        /// </summary>
        private WorkbookMapper ExcelWorkbookMapper { get; set; }
        private string ExcelFilePath { get; set; }

        /// <summary>
        /// Keyed by the reference id built from a member row's key and name. LoadMembers fills it,
        /// and GetAssignedMember resolves work item assignments against it.
        /// </summary>
        private readonly IDictionary<string, CacheMember> _members = new Dictionary<string, CacheMember>();
        /// <summary>
        /// Keyed by the iteration reference id. A later row with the same key and name replaces an
        /// earlier one.
        /// </summary>
        private readonly IDictionary<string, CacheIteration> _iterations = new Dictionary<string, CacheIteration>();
        /// <summary>
        /// Keyed by the BackEndId of the parent work item. Attachments whose parent cannot be
        /// resolved never enter this map.
        /// </summary>
        private readonly IDictionary<string, IList<CacheAttachment>> _attachments = new Dictionary<string, IList<CacheAttachment>>();
        /// <summary>
        /// Keyed by the schema mapped name of each type. IndexWorkItems reads it with the indexer,
        /// so LoadWorkItemTypes must have filled all three entries first.
        /// </summary>
        private readonly IDictionary<string, CacheWorkItemType> _workItemTypes = new Dictionary<string, CacheWorkItemType>();
        /// <summary>
        /// Lets an entry be found either by its numeric Id or by its BackEndId, the two keys that
        /// WorkItemMultiIndexEntry exposes.
        /// </summary>
        private readonly WorkItemMultiIndex _workItems = new WorkItemMultiIndex();

        internal DataProvider(CacheContext context, ConnectionInformationManager connectionCtx) {
            PreCondition.AssertNotNull(context, "context");
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

            this.ConnectionContext = connectionCtx;
            this._context = context;
            this._schema = context.Schema;
        }

        /// <summary>
        /// Requires a prior LoadProjects call that found a project sheet, because Project is
        /// dereferenced below. Iterations are loaded before work items because GetAssignedIteration
        /// looks up the _iterations map.
        /// </summary>
        internal void LoadProjectData(ValueChain<String> idChain) {
            PreCondition.AssertNotNull(idChain, "idChain");

            if (!this._dataLoaded) {
                this.LoadIterationData();
                this.LoadWorkItemData();

                // Passes the iteration list, null for the second collection, and the built work
                // items keyed by their numeric row key.
                this.Project.ImportData(
                    _iterations.Values.ToList(),
                    null,
                    _workItems.Convert(idxEntry => new KeyValuePair<Int32, CacheWorkItem>(idxEntry.Id, idxEntry.WorkItem))
                );

                // The project becomes the context's current project only when its UniqueId equals
                // the bottom of the requested id chain.
                if (this.Project.UniqueId == idChain.Bottom) {
                    this._context.CurrentProject = this.Project;
                }
            }

            // Set outside the branch, so the flag stays true once loading has been attempted.
            this._dataLoaded = true;
        }

        private void LoadIterationData() {
            // Without a primary key on the iterations sheet, no iterations are loaded at all and
            // every work item later resolves to iteration -1.
            if (this.ExcelWorkbookMapper.IterationsSheet.IsContained && ScrumTable.Common.Data.DataTableUtil.HasPrimaryKey(this.ExcelWorkbookMapper.IterationsSheet.Sheet)) {
                // Counts only iterations that are actually created. For example, rows A, one with
                // an empty name, and B receive the values 0 and 1.
                Double index = 0;

                foreach (var iteration in this.ExcelWorkbookMapper.IterationsSheet.Sheet.Rows.OfType<DataRow>()) {
                    var name = iteration.GetColumnValue<String>(this._schema.IterationSchema.Name.SchemaMappedName, String.Empty);

                    if (!String.IsNullOrEmpty(name)) {
                        // A missing start or end cell defaults to the current time. Both default
                        // to the same captured instant.
                        var now = DateTime.Now;
                        var startTime = iteration.GetColumnValue(this._schema.IterationSchema.StartTime.SchemaMappedName, now);
                        var endTime = iteration.GetColumnValue(this._schema.IterationSchema.EndTime.SchemaMappedName, now);
                        var iterationId = iteration.TryGetFirstPrimaryKey(-1);
                        
                        if (iterationId != -1) {
                            // Iterations are stored under the same kind of key/name reference id
                            // that work item cells are matched against in
                            // GetAssignedIterationByRefId.
                            var iterationRefId = RefIdConverter.ToRefId(iterationId, name);

                            this._iterations[iterationRefId] = this._context.ElementFactory.CreateIteration(
                                iterationRefId,
                                iterationId,
                                index++,
                                name,
                                name,
                                startTime,
                                endTime
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. Links need every row already indexed, attachments look up their
        /// parents in the index, and CreateWorkItems consumes both the links and the attachment
        /// lists.
        /// </summary>
        private void LoadWorkItemData() {
            this.IndexWorkItems();
            this.EstablishWorkItemLinks();
            this.CreateAttachments();
            this.CreateWorkItems();
        }

        private void IndexWorkItems() {
            this.IndexWorkItemsByType(this.ExcelWorkbookMapper.UserStorySheet, this._workItemTypes[this._schema.UserStorySchema.SchemaMappedName]);
            this.IndexWorkItemsByType(this.ExcelWorkbookMapper.TaskSheet, this._workItemTypes[this._schema.TaskSchema.SchemaMappedName]);
            this.IndexWorkItemsByType(this.ExcelWorkbookMapper.BugSheet, this._workItemTypes[this._schema.BugSchema.SchemaMappedName]);
        }

        /// <summary>
        /// Unlike the iteration, attachment and member loaders, this does not check the sheet for a
        /// primary key. Rows whose key lookup yields -1 are dropped individually instead.
        /// </summary>
        private void IndexWorkItemsByType(SheetMapping sheetMapping, CacheWorkItemType type) {
            if (sheetMapping.IsContained) {
                foreach (var workItem in sheetMapping.Sheet.Rows.OfType<DataRow>()) {
                    var name = workItem.GetColumnValue<String>(type.NameField.Schema.SchemaMappedName, String.Empty);
                    if (!String.IsNullOrEmpty(name)) {
                        var id = workItem.TryGetFirstPrimaryKey(-1);
                        // Computed before the key check, but it is only stored when the key is
                        // valid.
                        var backEndId = RefIdConverter.ToRefId(id, name);

                        if (id != -1) {
                            this._workItems.Set(new WorkItemMultiIndexEntry {
                                Data = workItem,
                                Id = id,
                                Type = type,
                                BackEndId = backEndId
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each indexed item whose type maps a parent id column, the parent cell is resolved
        /// and a link is added in both directions. A parent that is not among the indexed rows is
        /// silently ignored.
        /// </summary>
        private void EstablishWorkItemLinks() {
            foreach (var indexEntry in this._workItems) {
                var parentIdFieldName = this.ExcelWorkbookMapper.GetParentIdFieldName(indexEntry.Type.Schema);
                if (parentIdFieldName != null) {
                    var parentRefId = indexEntry.Data.GetColumnValue<String>(parentIdFieldName, null);
                    var parentIndexEntry = this.GetWorkItemIndexEntryByRefId(parentRefId);

                    if (parentIndexEntry != null) {
                        indexEntry.ParentLinks.Add(this._context.ElementFactory.CreateWorkItemLink(parentIndexEntry.Id, parentIndexEntry.BackEndId));
                        parentIndexEntry.ChildLinks.Add(this._context.ElementFactory.CreateWorkItemLink(indexEntry.Id, indexEntry.BackEndId));
                    }
                }
            }
        }

        /// <summary>
        /// First tries the text as a full back-end reference id. Failing that, it tries the numeric
        /// id that RefIdConverter.FromRefId derives from the same text. Null, empty or unmatched
        /// input yields null.
        /// </summary>
        private WorkItemMultiIndexEntry GetWorkItemIndexEntryByRefId(String refId) {
            if (!String.IsNullOrEmpty(refId)) {
                if (this._workItems.ContainsBackEndId(refId)) {
                    return this._workItems.GetByBackEndId(refId);
                }

                var id = RefIdConverter.FromRefId(refId);
                if (this._workItems.ContainsId(id)) {
                    return this._workItems.GetById(id);
                }
            }

            return null;
        }

        /// <summary>
        /// An attachment is created only when the sheet has a primary key and the row has a name, a
        /// key and a resolvable parent work item. All other rows are dropped.
        /// </summary>
        private void CreateAttachments() {
            if (this.ExcelWorkbookMapper.AttachmentsSheet.IsContained && ScrumTable.Common.Data.DataTableUtil.HasPrimaryKey(this.ExcelWorkbookMapper.AttachmentsSheet.Sheet)) {
                foreach (var attachment in this.ExcelWorkbookMapper.AttachmentsSheet.Sheet.Rows.OfType<DataRow>()) {
                    var name = attachment.GetColumnValue<String>(this._schema.AttachmentSchema.Name.SchemaMappedName, String.Empty);
                    if (!String.IsNullOrEmpty(name)) {

                        var uriRaw = attachment.GetColumnValue<String>(this._schema.AttachmentSchema.Uri.SchemaMappedName, String.Empty);
                        var uri = this.GetLinkedFileUri(uriRaw);

                        var id = attachment.TryGetFirstPrimaryKey(-1);
                        if (id != -1) {

                            var parentIndexEntryBackEndId = this.GetAttachmentParent(attachment);
                            if (parentIndexEntryBackEndId != null) {

                                var cacheAttachment = this._context.ElementFactory.CreateAttachment(
                                    name,
                                    id,
                                    string.Empty,
                                    uri
                                );
                                // Groups the attachment under its parent's BackEndId.
                                // GetAssignedAttachments later hands the list to that work item.
                                this.GetAttachmentList(parentIndexEntryBackEndId).Add(cacheAttachment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blank input gives null. A parsed Uri is returned as is when its local path exists.
        /// Otherwise the path is retried relative to the workbook's folder. If neither exists, the
        /// parsed Uri is still returned, and unparsable text gives null.
        /// </summary>
        private Uri GetLinkedFileUri(String uriRaw) {
            if (String.IsNullOrWhiteSpace(uriRaw)) {
                return null;   
            }

            Uri uri;
            if (Uri.TryCreate(uriRaw, UriKind.RelativeOrAbsolute, out uri)) {
                if (System.IO.File.Exists(uri.ToLocalPath())) {
                    return uri;
                }

                // For example, a workbook at C:\data\board.xlsx and a cell holding pics\a.png
                // resolve to C:\data\pics\a.png.
                var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.ExcelFilePath), uri.ToLocalPath());
                if (System.IO.File.Exists(path)) {
                    return new Uri(path, UriKind.RelativeOrAbsolute);
                }
            }

            return uri;
        }

        /// <summary>
        /// Returns the parent work item's BackEndId. It returns null when the attachment schema
        /// maps no parent column or the cell matches no indexed work item.
        /// </summary>
        private String GetAttachmentParent(DataRow contentRow) {
            var parentIdFieldName = this.ExcelWorkbookMapper.GetParentIdFieldName(this._schema.AttachmentSchema);
            if (parentIdFieldName != null) {
                var parentRefId = contentRow.GetColumnValue<String>(parentIdFieldName, null);
                var parentIndexEntry = this.GetWorkItemIndexEntryByRefId(parentRefId);

                if (parentIndexEntry != null) {
                    return parentIndexEntry.BackEndId;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the list on first use, so a parent with several attachment rows collects them
        /// all in one list.
        /// </summary>
        private IList<CacheAttachment> GetAttachmentList(String parentId) {
            if (!this._attachments.ContainsKey(parentId)) {
                this._attachments[parentId] = new List<CacheAttachment>();
            }

            return this._attachments[parentId];
        }

        /// <summary>
        /// Runs last in LoadWorkItemData, after links and attachment lists are complete. Each work
        /// item is created with an empty revision history.
        /// </summary>
        private void CreateWorkItems() {
            foreach (var ie in this._workItems) {
                ie.WorkItem = this._context.ElementFactory.CreateWorkItem(
                    ie.Type,
                    ie.Id,
                    this.GetAssignedValue(ie, ie.Type.NameField, String.Empty) as String,
                    0,
                    this.GetAssignedIteration(ie),
                    this.GetAssignedState(ie),
                    this.GetAssignedValue(ie, ie.Type.DescriptionField, String.Empty) as String,
                    this.GetAssignedMember(ie),
                    this.GetAssignedValues(ie),
                    ie.ParentLinks,
                    ie.ChildLinks,
                    this.GetAssignedAttachments(ie),
                    new CacheWorkItemRevision[0]
                );
            }
        }

        /// <summary>
        /// Returns -1 when the type maps no iteration column or nothing matches. The cell is first
        /// tried as an iteration reference id. Otherwise it is treated as a reference into the
        /// iterations sheet, and the canonical id is rebuilt from that row's key and name before
        /// retrying.
        /// </summary>
        private Int32 GetAssignedIteration(WorkItemMultiIndexEntry indexEntry) {
            var iteration = -1;

            var mappedIterationField = this.ExcelWorkbookMapper.GetIterationIdFieldName(indexEntry.Type.Schema);
            if (mappedIterationField != null) {
                var iterationRefId = indexEntry.Data.GetColumnValue<String>(mappedIterationField, null);
                
                iteration = this.GetAssignedIterationByRefId(iterationRefId);

                DataRow iterationRow;
                if (iteration == -1 && this.ExcelWorkbookMapper.IterationsSheet.TryGetByRefId(iterationRefId, out iterationRow)) {
                    iterationRefId = RefIdConverter.ToRefId(iterationRow.TryGetFirstPrimaryKey(-1), iterationRow.GetColumnValue<String>(this._schema.IterationSchema.Name.SchemaMappedName, String.Empty));
                    iteration = this.GetAssignedIterationByRefId(iterationRefId);
                }
            }

            return iteration;
        }

        /// <summary>
        /// Returns the Id of the cached iteration, which LoadIterationData set from the row's
        /// primary key.
        /// </summary>
        private Int32 GetAssignedIterationByRefId(String iterationRefId) {
            if (!String.IsNullOrEmpty(iterationRefId) && this._iterations.ContainsKey(iterationRefId)) {
                return this._iterations[iterationRefId].Id;
            }

            return -1;
        }

        /// <summary>
        /// Only non-predefined fields whose column exists in the row's table are included, keyed by
        /// mapped name. Missing columns are omitted rather than filled with defaults.
        /// </summary>
        private Dictionary<String, Object> GetAssignedValues(WorkItemMultiIndexEntry indexEntry) {
            var values = new Dictionary<String, Object>();

            foreach (var propertyDefinition in indexEntry.Type.NonPredefinedFieldDefinitions) {
                if (indexEntry.Data.Table.Columns.Contains(propertyDefinition.Schema.SchemaMappedName)) {
                    values[propertyDefinition.Schema.SchemaMappedName] = this.GetAssignedValue(indexEntry, propertyDefinition);
                }
            }
            
            return values;
        }

        /// <summary>
        /// A work item without attachments receives an empty array.
        /// </summary>
        private IList<CacheAttachment> GetAssignedAttachments(WorkItemMultiIndexEntry indexEntry) {
            return this._attachments.ContainsKey(indexEntry.BackEndId)
                ? this._attachments[indexEntry.BackEndId]
                : new CacheAttachment[0];
        }
        
        /// <summary>
        /// For fields with allowed values, the raw cell is read first. If SheetValueDefinition
        /// marks its text as a default-value entry, the plain value is extracted and converted to
        /// the schema type. The result is kept only if it is an allowed value; otherwise the
        /// field's own default is used. Other fields use a typed read, and defaultValue stands when
        /// that read fails.
        /// </summary>
        private Object GetAssignedValue(WorkItemMultiIndexEntry indexEntry, CacheFieldDefinition fieldDef, Object defaultValue = null) {
            var result = defaultValue;

            if (fieldDef.HasAllowedValues) {
                var assignedValue = indexEntry.Data.GetColumnValue(fieldDef.Schema.SchemaMappedName);
                object unboundedValue = assignedValue.Value;

                if (SheetValueDefinition.IsDefaultValue(assignedValue.ToString())) {
                    ObjectUtil.TryChangeType(SheetValueDefinition.GetValueFromDefaultValue(assignedValue.ToString()), fieldDef.Schema.SchemaType, out unboundedValue);
                }

                if (fieldDef.AllowedValues.Contains(unboundedValue)) {
                    result = unboundedValue;
                } else {
                    result = fieldDef.DefaultValue;
                }
            } else {
                object value;
                if (indexEntry.Data.TryGetColumnValue(fieldDef.Schema.SchemaType, fieldDef.Schema.SchemaMappedName, out value)) {
                    result = value;
                }
            }

            return result;
        }

        /// <summary>
        /// The result is turned into text with ToString, so the state lookup must produce a
        /// non-null value.
        /// </summary>
        private String GetAssignedState(WorkItemMultiIndexEntry indexEntry) {
            return this.GetAssignedValue(indexEntry, indexEntry.Type.StateField, null).ToString();
        }

        /// <summary>
        /// Resolves the member in the same two steps as iterations. It returns the member's
        /// reference id, or an empty string when nothing matches.
        /// </summary>
        private String GetAssignedMember(WorkItemMultiIndexEntry indexEntry) {
            var memberRefID = indexEntry.Data.GetColumnValue<String>(indexEntry.Type.MemberIdField.Schema.SchemaMappedName);
            var memberID = this.GetAssignedMemberByRefId(memberRefID);

            DataRow memberRow;
            // The cell may refer to a members sheet row by another form of reference. The
            // canonical id is rebuilt from that row's key and name, then looked up again.
            if (String.IsNullOrEmpty(memberID) && this.ExcelWorkbookMapper.MembersSheet.TryGetByRefId(memberRefID, out memberRow)) {
                memberRefID = RefIdConverter.ToRefId(memberRow.TryGetFirstPrimaryKey(-1), memberRow.GetColumnValue<String>(this._schema.MemberSchema.Name.SchemaMappedName, String.Empty));
                memberID = this.GetAssignedMemberByRefId(memberRefID);
            }

            return memberID;
        }

        /// <summary>
        /// Returns the reference id itself rather than a numeric id, since members are keyed by it.
        /// </summary>
        private String GetAssignedMemberByRefId(String memberRefId) {
            if (!String.IsNullOrEmpty(memberRefId) && this._members.ContainsKey(memberRefId)) {
                return memberRefId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Entry point that must precede LoadProjectData. Members and work item types are loaded
        /// before the project because CreateProject receives both collections.
        /// </summary>
        internal void LoadProjects(String filePathToDeserialize) {
            PreCondition.AssertNotNullOrEmpty(filePathToDeserialize, "filePathToDeserialize");

            this.ExcelFilePath = filePathToDeserialize;
            this.ExcelWorkbookMapper = new WorkbookMapper(new ScrumTable.Common.Excel.OpenXmlSdk.OpenXmlWorkbookSerializer(this.ExcelFilePath), this._schema);

            this.LoadMembers();
            this.LoadWorkItemTypes();
            this.LoadProjects();
        }
        
        /// <summary>
        /// Project stays null when the workbook has no project sheet. Otherwise it is always
        /// created with id 1.
        /// </summary>
        private void LoadProjects() {
            if (this.ExcelWorkbookMapper.ProjectSheet.IsContained) {
                this.Project = this._context.ElementFactory.CreateProject(
                    1, // fake
                    this.ExcelWorkbookMapper.ProjectName,
                    ScrumTable.Common.Net.ServiceRegistration.Empty,
                    ScrumTable.Common.Net.ServiceRegistration.Empty,
                    null,
                    this._members.Values,
                    this._workItemTypes.Values
                );
            }
        }

        /// <summary>
        /// Loads nothing unless the members sheet has a primary key. The index counts only members
        /// that are actually created, and a member whose name equals a connection's
        /// OriginalUserName is flagged and bound to that connection.
        /// </summary>
        private void LoadMembers() {
            if (this.ExcelWorkbookMapper.MembersSheet.IsContained && ScrumTable.Common.Data.DataTableUtil.HasPrimaryKey(this.ExcelWorkbookMapper.MembersSheet.Sheet)) {
                var index = 0;
                foreach (var member in this.ExcelWorkbookMapper.MembersSheet.Sheet.Rows.OfType<DataRow>()) {
                    var id = member.TryGetFirstPrimaryKey(-1);
                    if (id != -1) {
                        var name = member.GetColumnValue<String>(this._schema.MemberSchema.Name.SchemaMappedName, String.Empty);
                        if (!String.IsNullOrEmpty(name)) {
                            var mail = member.GetColumnValue<String>(this._schema.MemberSchema.EMail.SchemaMappedName, String.Empty);
                            var refId = RefIdConverter.ToRefId(id, name);
                            var pictureUriRaw = member.GetColumnValue<String>(this._schema.MemberSchema.PictureUri.SchemaMappedName, String.Empty);

                            // Only the first connection with a matching original user name is
                            // used.
                            var connection = this.ConnectionContext.FirstOrDefault(ci => ci.OriginalUserName == name);
                            var cacheMember = this._context.ElementFactory.CreateMember(
                                index++,
                                refId,
                                mail,
                                name,
                                string.Empty,
                                name,
                                connection != null,
                                null
                            );
                            if (connection != null) {
                                // The connection's BackEndId becomes the member's name, not its
                                // reference id.
                                connection.BackEndId = name;
                            }

                            var pictureUri = this.GetLinkedFileUri(pictureUriRaw);
                            // The picture URL is assigned only when the cell resolved to a Uri, so
                            // blank or unparsable cells leave the factory's value in place.
                            if (pictureUri != null) {
                                cacheMember.PictureUrl = pictureUri;
                            }

                            this._members[refId] = cacheMember;
                        }
                    }
                }
            }
        }

        private void LoadWorkItemTypes() {
            this.LoadWorkItemType(
                this._schema.UserStorySchema,
                this._schema.UserStorySchema.State,
                this.ExcelWorkbookMapper.UserStoryTypeSettings
            );

            this.LoadWorkItemType(
                this._schema.BugSchema,
                this._schema.BugSchema.State,
                this.ExcelWorkbookMapper.BugTypeSettings
            );

            this.LoadWorkItemType(
                this._schema.TaskSchema,
                this._schema.TaskSchema.State,
                this.ExcelWorkbookMapper.TaskTypeSettings
            );
        }

        /// <summary>
        /// When the type has no settings row, definition is null. Both field definitions and
        /// transitions then fall back to the state schema defaults.
        /// </summary>
        private void LoadWorkItemType(
            SchemaBase workItemTypeSchema,
            SchemaBase stateSchema,
            DataRow toLoadTypeFrom
        ) {
            var definition = toLoadTypeFrom != null ? new SheetValueDefinition(toLoadTypeFrom) : null;
            var workItemType = this._context.ElementFactory.CreateWorkItemType(
                workItemTypeSchema.SchemaMappedName,
                workItemTypeSchema,
                GetFieldDefinitions(workItemTypeSchema, stateSchema, definition),
                this._context.ElementFactory.CreateWorkflow(
                    GetTransitions(stateSchema, definition),
                    stateSchema
                )
            );

            this._workItemTypes[workItemTypeSchema.SchemaMappedName] = workItemType;
        }

        /// <summary>
        /// Uses the settings row's values whenever a row exists, even when its list is empty;
        /// otherwise it uses the schema's default allowed values.
        /// </summary>
        private IEnumerable<CacheTransition> GetTransitions(SchemaBase stateSchema, SheetValueDefinition stateRow) {
            return this._context.ElementFactory.CreateTransitions(stateRow != null ? stateRow.Values : stateSchema.SchemaDefaultAllowedValues);
        }
        
        /// <summary>
        /// The state field always comes first, as a picklist. Its values come from the settings row
        /// when that row has any values, otherwise from the schema, and its default comes from the
        /// row when set. Each remaining schema field follows in schema order.
        /// </summary>
        private IEnumerable<CacheFieldDefinition> GetFieldDefinitions(SchemaBase workItemTypeSchema, SchemaBase stateSchema, SheetValueDefinition stateRow) {
            IList<CacheFieldDefinition> result = new List<CacheFieldDefinition>();

            result.Add(this._context.ElementFactory.CreateFieldDefinition(
                stateSchema.SchemaDisplayName, 
                stateSchema, 
                DataType.Picklist, 
                (stateRow != null && stateRow.Values.Count > 0) ? stateRow.Values : stateSchema.SchemaDefaultAllowedValues, 
                stateRow != null && stateRow.DefaultValue != null ? stateRow.DefaultValue : stateSchema.SchemaDefaultValue
            ));

            foreach (var fieldDef in workItemTypeSchema.Schemata) {
                if (fieldDef != stateSchema) {
                    // The settings sheet is optional. Without it, or without a row matching the
                    // mapped name, the definition is built from the field type alone.
                    var settingsRow = ExcelWorkbookMapper.SettingsSheet.IsContained ? this.ExcelWorkbookMapper.SettingsSheet.Sheet.SearchForRow(fieldDef.SchemaMappedName) : null;
                    var definition = settingsRow != null ? new SheetValueDefinition(settingsRow, fieldDef.SchemaType) : new SheetValueDefinition(fieldDef.SchemaType);

                    result.Add(this._context.ElementFactory.CreateFieldDefinition(
                        fieldDef.SchemaDisplayName, 
                        fieldDef,
                        fieldDef.IsSchemaReference ? DataType.Picklist : DataTypeConverter.TryToDataType(fieldDef.SchemaType), 
                        definition.Values, 
                        definition.DefaultValue
                    ));
                }
            }

            return result;
        }
    }

}
