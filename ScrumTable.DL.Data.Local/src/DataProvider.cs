/*
 * Builds the in-memory cache for a local data source from one XML file. LoadProjects(string)
 * deserializes the file into a DataStorage and indexes every raw data object. It then creates
 * teams, members, projects, reports, iterations and work items through the context's element
 * factory, in a fixed order, because later steps look up earlier results through the index
 * entries' DataLayerObject. Created elements are collected per project in ProjectData buckets
 * keyed by the owning project's index. LoadProjectData must run afterwards: its first call hands
 * each project's buckets to the context projects, and every call makes the matching project
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Common.Net;
using ScrumTable.Common.Security;
using ScrumTable.DL.Data.Common.Serialization;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Local.Config.Driver;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Local
{
	internal class DataProvider
    {
		#region Fields

		private readonly DriverConfig _config;
        private readonly CacheContext _context;
        private readonly ScrumTableV1Schema _schema;
        /// <summary>
        /// Per-project buckets, keyed by the project index entry's Index; entries are created
        /// lazily by the int indexer, so a lookup with an unknown key yields an empty bucket rather
        /// than failing.
        /// </summary>
        private readonly IDictionary<int, ProjectData> _projectData = new Dictionary<int, ProjectData>();

        private bool _dataLoaded;
        /// <summary>
        /// Holds only the directory of the deserialized XML file (see GetDirectoryName in
        /// LoadProjects), which GetUriData uses as the base for relative file paths.
        /// </summary>
        private string _xmlFilePath;

		#endregion

        #region Properties

        /// <summary>
        /// Null until LoadProjects(string) has run; filled in LoadProjects() with one CacheProject
        /// per project data object.
        /// </summary>
        internal IList<CacheProject> Projects { get; private set; }
	    private DataStorage Storage { get; set; }
	    private ConnectionInformationManager ConnectionContext { get; set; }
        /// <summary>
        /// Maps raw id chains to index entries; each entry carries the raw object, its Index and,
        /// once loaded, the created cache element in DataLayerObject.
        /// </summary>
        private DataObjectIndex<ICacheElement> Indices { get; set; }
        /// <summary>
        /// Get-or-create: the first access for a key stores a new empty ProjectData, so the loaders
        /// can Add to its lists without checking for existence.
        /// </summary>
        private ProjectData this[int cacheProjectIndex]
        {
            get
            {
                if (!_projectData.ContainsKey(cacheProjectIndex))
                {
                    _projectData[cacheProjectIndex] = new ProjectData();
                }
                
                return _projectData[cacheProjectIndex];
            }
        }

        /// <summary>
        /// Resolves an element's bucket from its id chain: builds a one-element chain from the
        /// chain's Bottom value, looks up that index entry and uses its Index as the bucket key.
        /// The element lands in the bucket LoadProjects fills only when that bottom value is the
        /// owning project's raw id.
        /// </summary>
        private ProjectData this[ValueChain<string> rawDataObjectIds]
        {
            get { return this[Indices[new ValueChain<string>(rawDataObjectIds.Bottom)].Index]; }
        }

        #endregion

		#region Constructor

		internal DataProvider(DriverConfig config, CacheContext context, ConnectionInformationManager connectionCtx)
        {
			PreCondition.AssertNotNull(config, "config");
			PreCondition.AssertNotNull(context, "context");
			PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

			ConnectionContext = connectionCtx;
			_config = config;
            _context = context;
            _schema = context.Schema;
        }

		#endregion

		#region Methods

        /// <summary>
        /// Runs after LoadProjects(string). The import happens only on the first call, guarded by
        /// _dataLoaded; later calls only change the current project. If no project's UniqueId
        /// equals idChain.Bottom, CurrentProject is left unchanged.
        /// </summary>
        internal void LoadProjectData(ValueChain<string> idChain)
        {
            PreCondition.AssertNotNull(idChain, "idChain");

            foreach (var project in _context.Projects)
            {
                if (!_dataLoaded)
                {
                    // project.Id is used as the bucket key, so it must equal the index passed to
                    // CreateProject; otherwise the indexer creates an empty bucket and the project
                    // imports nothing. Work item entries are turned into (Index, CacheWorkItem)
                    // pairs with "as", so an entry holding another element type becomes a null
                    // value.
                    project.ImportData(this[project.Id].Iterations,
                                       this[project.Id].Reports,
                                       this[project.Id].WorkItems.Convert(indexEntry => new KeyValuePair<int, CacheWorkItem>(indexEntry.Index,
                                                                                                                       indexEntry.DataLayerObject as CacheWorkItem)));
                }

                if (project.UniqueId == idChain.Bottom)
                {
                    _context.CurrentProject = project;
                }
            }

            // Set only after the loop, so the first call imports data into every project before
            // any later call can skip the import.
            _dataLoaded = true;
        }

        /// <summary>
        /// The load order below is required. Teams come before members because LoadTeamRefs reads
        /// the teams' ReferenceName. Members come before projects because the base data provider
        /// and CreateProject receive the member list. Projects come before work items because the
        /// work item types come from ProjectBaseData. Iterations come before work items because
        /// GetIterationId checks for a CacheIteration.
        /// </summary>
        internal void LoadProjects(string xmlFilePathToDeserialize)
        {
            PreCondition.AssertNotNullOrEmpty(xmlFilePathToDeserialize, "xmlFilePathToDeserialize");

            _xmlFilePath = System.IO.Path.GetDirectoryName(xmlFilePathToDeserialize);
            Storage = new DataStorageSerializer(_schema).Deserialize(xmlFilePathToDeserialize);
            Indices = new DataObjectIndex<ICacheElement>(Storage);

            LoadTeams();
            LoadMembers();
            LoadProjects();
            LoadReports();
            LoadIterationData();
            LoadWorkItemData();
        }

        /// <summary>
        /// Each project gets its own base data provider, built from that project's member list, and
        /// the provider's WorkItemTypes become the project's work item types.
        /// </summary>
        private void LoadProjects()
        {
            Projects = new List<CacheProject>();

            foreach (var indexEntry in Indices.GetByDataAccessObject (_schema.ProjectSchema))
            {
                this[indexEntry.Index].ProjectName = GetData(indexEntry.RawDataObject, _schema.ProjectSchema.Name, string.Empty);
                // Members and Teams are the ProjectData's own list instances, so the project
                // created below holds the same lists that LoadMembers and LoadTeams filled.
                this[indexEntry.Index].ProjectBaseData = LoadBaseDataProvider(this[indexEntry.Index].Members);

                var project = _context.ElementFactory.CreateProject(indexEntry.Index,
                                                                    this[indexEntry.Index].ProjectName,
                                                                    ServiceRegistration.Empty,
                                                                    ServiceRegistration.Empty,
                                                                    this[indexEntry.Index].Teams,
                                                                    this[indexEntry.Index].Members,
                                                                    this[indexEntry.Index].ProjectBaseData.WorkItemTypes);
                indexEntry.DataLayerObject = project;

                Projects.Add(project);
            }
        }

        /// <summary>
        /// Creates the provider type named in the configuration by reflection, passing the cache
        /// context and the member list to its constructor.
        /// </summary>
        private IBaseDataProvider LoadBaseDataProvider(IEnumerable<CacheMember> members)
        {
            // GetType is called with throwOnError and ignoreCase set, so an unknown type name
            // throws here instead of returning null; a missing matching constructor makes
            // CreateInstance throw.
            var baseData = Activator.CreateInstance(Type.GetType(_config.BaseDataProvider, true, true), _context, members);
            // A created type that does not implement IBaseDataProvider gives null here, and
            // LoadProjects then fails when it reads WorkItemTypes.
            return baseData as IBaseDataProvider;
        }

        private void LoadMembers()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.MemberSchema))
            {
                var memberName = GetData(indexEntry.RawDataObject, _schema.MemberSchema.Name, string.Empty);
              
                // Pairs the member with the first connection entry whose OriginalUserName equals
                // the member name; whether one was found is passed to CreateMember as a flag.
                var conInfo = ConnectionContext.Where(ci => ci.OriginalUserName == memberName).FirstOrDefault();
                var member = _context.ElementFactory.CreateMember(indexEntry.Index,
                                                                  memberName,
                                                                  GetData<string>(indexEntry.RawDataObject, _schema.MemberSchema.EMail, null),
                                                                  string.Empty,
                                                                  string.Empty,
                                                                  memberName,
                                                                  conInfo != null,
                                                                  LoadTeamRefs(indexEntry));
                // Writes the member name back into the matched connection entry as its BackEndId,
                // so the connection and the cache member share that identifier.
                if (conInfo != null)
                {
                    conInfo.BackEndId = memberName;
                }
                member.PictureUrl = GetUriData(indexEntry.RawDataObject, _schema.MemberSchema.PictureUri);
                indexEntry.DataLayerObject = member;
                // Unlike projects, members are bucketed through their id chain, whose Bottom
                // identifies the owning project.
                this[indexEntry.RawDataObjectIds].Members.Add(member);
            }
        }

        /// <summary>
        /// Returns the ReferenceName of each team the member refers to, or an empty list when the
        /// TeamIds value is missing. The teams must already be loaded, because the names are read
        /// from DataLayerObject.
        /// </summary>
        private IEnumerable<string> LoadTeamRefs(DataObjectIndexEntry<ICacheElement> indexEntry)
        {
            var rawRefs = GetData(indexEntry.RawDataObject, _schema.MemberSchema.TeamIds, ValueChain<string>.Empty);
            IList<string> refs = new List<string>();
            // The TeamIds value is either one id chain or a MultiValueChain holding several; both
            // forms are resolved through the index.
            if (rawRefs != ValueChain<string>.Empty)
            {
                if (rawRefs is MultiValueChain<string>)
                {
                    foreach (var v in ((MultiValueChain<string>)rawRefs).MultiChain)
                    {
                        refs.Add(Indices[v].DataLayerObject.ReferenceName);
                    }
                }
                else
                {
                    refs.Add(Indices[rawRefs].DataLayerObject.ReferenceName);
                }
            }
            return refs;
        }

        /// <summary>
        /// Team name serves as both the name and the reference name passed to CreateTeam.
        /// </summary>
        private void LoadTeams()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.TeamSchema))
            {
                var name = GetData(indexEntry.RawDataObject, _schema.TeamSchema.Name, string.Empty);
                var team = _context.ElementFactory.CreateTeam(indexEntry.Index, name, name);
                indexEntry.DataLayerObject = team;
                this[indexEntry.RawDataObjectIds].Teams.Add(team);
            }
        }

        /// <summary>
        /// Each report gets two string field definitions, each built from one NamedValue used both
        /// as the default and as the only allowed value.
        /// </summary>
        private void LoadReports()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.ReportSchema))
            {
                var pathData = new NamedValue(null, GetData(indexEntry.RawDataObject, _schema.ReportSchema.Name, string.Empty));
                var nameData = new NamedValue(null, GetData(indexEntry.RawDataObject, _schema.ReportSchema.Path, string.Empty));
                var uriData = GetUriData(indexEntry.RawDataObject, _schema.ReportSchema.FullPath);

                var pathField = _context.ElementFactory.CreateFieldDefinition<NamedValue>((string)_schema.ReportSchema.Name, _schema.ReportSchema.Name.SchemaDisplayName, DataType.String, pathData, new[] {pathData});
                var nameField = _context.ElementFactory.CreateFieldDefinition<NamedValue>((string)_schema.ReportSchema.Path, _schema.ReportSchema.Path.SchemaDisplayName, DataType.String, nameData, new[] {nameData});
                var report = _context.ElementFactory.CreateReport(pathData.Value, nameData.Value, uriData, string.Empty, new[] {pathField, nameField});

                indexEntry.DataLayerObject = report;
                this[indexEntry.RawDataObjectIds].Reports.Add(report);
            }
        }

        /// <summary>
        /// All three work item kinds are created before UpdateReferences, because reference fields
        /// may point to any indexed element, including work items of another kind.
        /// </summary>
        private void LoadWorkItemData()
        {
            LoadUserStories();
            LoadTasks();
            LoadBugs();
            UpdateReferences();
        }

        private void LoadBugs()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.BugSchema))
            {
                // Bugs get a parent link to the owning user story (if any) and no child links. A
                // missing State falls back to the bug type's workflow TransitionStart, and a
                // missing Description stays null.
                var workItem = _context.ElementFactory.CreateWorkItem(
                    this[indexEntry.RawDataObjectIds].ProjectBaseData.BugType,
                    indexEntry.Index,
                    GetData(indexEntry.RawDataObject, _schema.BugSchema.Name, string.Empty),
                    0,
                    GetIterationId(indexEntry.RawDataObjectIds),
                    GetData(indexEntry.RawDataObject, _schema.BugSchema.State, this[indexEntry.RawDataObjectIds].ProjectBaseData.BugType.Workflow.TransitionStart),
                    GetData(indexEntry.RawDataObject, _schema.BugSchema.Description, (string)null),
                    string.Empty,
                    LoadValues(indexEntry.RawDataObject, _schema.BugSchema),
                    LoadParentLink(indexEntry.RawDataObjectIds),
                    new CacheWorkItemLink[] {},
                    LoadAttachments(indexEntry.RawDataObjectIds),
                    new CacheWorkItemRevision[] {});

                indexEntry.DataLayerObject = workItem;
                this[indexEntry.RawDataObjectIds].WorkItems.Add(indexEntry);
            }
        }

       
        private void LoadUserStories()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.UserStorySchema))
            {
                // User stories take the opposite link role to tasks and bugs: no parent link, and
                // child links to every task or bug directly under them.
                var workItem = _context.ElementFactory.CreateWorkItem(
                    this[indexEntry.RawDataObjectIds].ProjectBaseData.UserStoryType,
                    indexEntry.Index,
                    GetData<string>(indexEntry.RawDataObject, _schema.UserStorySchema.Name, string.Empty),
                    0,
                    GetIterationId(indexEntry.RawDataObjectIds),
                    GetData(indexEntry.RawDataObject, _schema.UserStorySchema.State, this[indexEntry.RawDataObjectIds].ProjectBaseData.UserStoryType.Workflow.TransitionStart),
                    GetData(indexEntry.RawDataObject, _schema.UserStorySchema.Description, (string)null),
                    string.Empty,
                    LoadValues(indexEntry.RawDataObject, _schema.UserStorySchema),
                    new CacheWorkItemLink[] { },
                    LoadChildLinks(indexEntry.RawDataObjectIds),
                    LoadAttachments(indexEntry.RawDataObjectIds),
                    new CacheWorkItemRevision[] { });

                indexEntry.DataLayerObject = workItem;
                this[indexEntry.RawDataObjectIds].WorkItems.Add(indexEntry);
            }
        }

        private void LoadTasks()
        {
                // Same construction as bugs but with the task type, so a task also links upward to
                // its user story.
                foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.TaskSchema))
                {
                    var workItem = _context.ElementFactory.CreateWorkItem(
                        this[indexEntry.RawDataObjectIds].ProjectBaseData.TaskType,
                        indexEntry.Index,
                        GetData(indexEntry.RawDataObject, _schema.TaskSchema.Name, string.Empty),
                        0,
                        GetIterationId(indexEntry.RawDataObjectIds),
                        GetData(indexEntry.RawDataObject, _schema.TaskSchema.State, this[indexEntry.RawDataObjectIds].ProjectBaseData.TaskType.Workflow.TransitionStart),
                        GetData(indexEntry.RawDataObject, _schema.TaskSchema.Description, (string)null),
                        string.Empty,
                        LoadValues(indexEntry.RawDataObject, _schema.TaskSchema),
                        LoadParentLink(indexEntry.RawDataObjectIds),
                        new CacheWorkItemLink[] { },
                        LoadAttachments(indexEntry.RawDataObjectIds),
                        new CacheWorkItemRevision[] { });

                    indexEntry.DataLayerObject = workItem;
                    this[indexEntry.RawDataObjectIds].WorkItems.Add(indexEntry);
                }
        }

        /// <summary>
        /// Copies every field schema's raw value into a dictionary keyed by SchemaMappedName;
        /// absent values are stored as null, and a repeated mapped name keeps the last value.
        /// </summary>
        private Dictionary<string, object> LoadValues(DataObject toGetValues, SchemaBase schema)
        {
            var values = new Dictionary<string, object>();

            foreach (var intern in schema.Schemata)
            {
                values[intern.SchemaMappedName] = GetData(toGetValues, intern);
            }

            return values;
        }

        /// <summary>
        /// Collects the bugs and tasks whose ParentChain equals the given chain; for a user story
        /// this yields its direct children.
        /// </summary>
        private IList<CacheWorkItemLink> LoadChildLinks(ValueChain<string> rawParentChain)
        {
            IList<CacheWorkItemLink> links = new List<CacheWorkItemLink>();
            // Only the index Index is used for each link, so child work items do not have to be
            // created yet; this is why user stories can load before tasks and bugs.
            var data = Indices.GetByDataAccessObjects(_schema.BugSchema, _schema.TaskSchema)
                              .Where(index => index.RawDataObjectIds.ParentChain == rawParentChain);
            data.ForEach(indexEntry => links.Add(_context.ElementFactory.CreateWorkItemLink(indexEntry.Index)));

            return links;
        }

        /// <summary>
        /// Returns zero or one link: the first user story whose own chain equals the child's
        /// ParentChain.
        /// </summary>
        private IList<CacheWorkItemLink> LoadParentLink(ValueChain<string> childChain)
        {
            IList<CacheWorkItemLink> links = new List<CacheWorkItemLink>();
            var data = Indices.GetByDataAccessObjects(_schema.UserStorySchema)
                              .Where(index => index.RawDataObjectIds == childChain.ParentChain)
                              .FirstOrDefault();
            if (data != null)
            {
                links.Add(_context.ElementFactory.CreateWorkItemLink(data.Index));
            }
            return links;
        }

        /// <summary>
        /// Attachments are found as index entries whose ParentChain equals the work item's chain,
        /// so only attachments directly under the work item are returned.
        /// </summary>
        private IList<CacheAttachment> LoadAttachments(ValueChain<string> rawParentChain)
        {
            IList<CacheAttachment> attachments = new List<CacheAttachment>();
            var data = Indices.GetByDataAccessObjects(_schema.AttachmentSchema)
                              .Where(index => index.RawDataObjectIds.ParentChain == rawParentChain);
            foreach (var indexEntry in data)
            {
                attachments.Add(_context.ElementFactory.CreateAttachment(GetData(indexEntry.RawDataObject, _schema.AttachmentSchema.Name, (string)null),
                                                                        indexEntry.Index,
                                                                        GetData(indexEntry.RawDataObject, _schema.AttachmentSchema.Description, (string)null),
                                                                        GetUriData(indexEntry.RawDataObject, _schema.AttachmentSchema.Uri)));
            }
            return attachments;
        }

        /// <summary>
        /// Second pass over all work items, run after all elements exist, so reference fields can
        /// be resolved to the referenced element's ReferenceName.
        /// </summary>
        private void UpdateReferences()
        {
            foreach (var pair in _projectData)
            {
                foreach (var indexEntry in pair.Value.WorkItems)
                {
                    var workItem = (CacheWorkItem) indexEntry.DataLayerObject;
                    // Only the schemas the work item type lists in SchemaReferences are treated as
                    // references; other fields keep the raw values from LoadValues.
                    foreach (var schema in workItem.Type.Schema.SchemaReferences)
                    {
                        UpdateReference(indexEntry.RawDataObject, workItem, schema);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the referenced id chain and replaces the value stored under the field's mapped
        /// name with the referenced element's ReferenceName. A null or empty chain leaves the value
        /// from LoadValues untouched.
        /// </summary>
        private void UpdateReference(DataObject rawData, CacheWorkItem workItem, SchemaBase fieldSchema)
        {
            var refId = GetData<ValueChain<string>>(rawData, fieldSchema, null);
            if (!ValueChain<string>.IsNullOrEmpty(refId))
            {
                workItem[fieldSchema.SchemaMappedName] = Indices[refId].DataLayerObject.ReferenceName;
            }
        }

        /// <summary>
        /// The index is used as the string id and for both numeric arguments. Missing StartTime or
        /// EndTime values default to the current time at load.
        /// </summary>
        private void LoadIterationData()
        {
            foreach (var indexEntry in Indices.GetByDataAccessObject(_schema.IterationSchema))
            {
                var iteration = _context.ElementFactory.CreateIteration(ObjectUtil.ConvertToString(indexEntry.Index),
                                                                        indexEntry.Index,
                                                                        indexEntry.Index,
                                                                        GetData(indexEntry.RawDataObject, _schema.IterationSchema.Name, string.Empty),
                                                                        indexEntry.RawDataObject.Id,
                                                                        GetData(indexEntry.RawDataObject, _schema.IterationSchema.StartTime, DateTime.Now),
                                                                        GetData(indexEntry.RawDataObject, _schema.IterationSchema.EndTime, DateTime.Now));
                indexEntry.DataLayerObject = iteration;
                this[indexEntry.RawDataObjectIds].Iterations.Add(iteration);
            }
        }

        /// <summary>
        /// Uses the first two links of the element's chain as the candidate iteration. A one-link
        /// chain returns -1 without a lookup. When those two links resolve to an element that is
        /// not a CacheIteration, for example a work item placed directly under a project, the
        /// result is also -1.
        /// </summary>
        private int GetIterationId(ValueChain<string> elementChain)
        {
            // Note: -1 is the id of the null iteration
            int iterationId = -1;

            if(elementChain.Count >= 2)
            {
                var indexEntry = Indices[elementChain.SubChain (0, 2)];
                if (indexEntry.DataLayerObject is CacheIteration)
                {
                    iterationId = ((CacheIteration) indexEntry.DataLayerObject).Id;
                }
            }

            return iterationId;
        }

        /// <summary>
        /// Returns the stored Uri, or null when the value is missing.
        /// </summary>
        private Uri GetUriData(DataObject toGetData, SchemaBase propSchema)
        {
            // A relative file path that does not exist as given is retried relative to the XML
            // file's directory. For example, "img/a.png" with the XML in "C:\data" becomes
            // "C:\data\img\a.png", but only if that file exists; otherwise the original Uri is
            // kept.
            Uri uriData = GetData<Uri>(toGetData, propSchema, null);

            // file path specified rewrite it if nessessary
            if (uriData != null && uriData.ContainsFilePath() && !System.IO.File.Exists(uriData.ToLocalPath()) && !uriData.IsAbsoluteUri)
            {
                // try loading relative to cached xml file.
                if (System.IO.File.Exists(System.IO.Path.Combine(_xmlFilePath, uriData.ToLocalPath())))
                {
                   // Built with RelativeOrAbsolute so the combined path is accepted whether or not
                   // the base directory was rooted.
                   uriData = new Uri(System.IO.Path.Combine(_xmlFilePath, uriData.ToLocalPath()), UriKind.RelativeOrAbsolute);
               }
            }
            return uriData;
        }
         
        /// <summary>
        /// Takes the first data value whose Name equals the schema name and converts it with the
        /// schema's type. No match, or a null conversion result, returns defaultValue. Any other
        /// value is cast directly, so a stored type that differs from T throws
        /// InvalidCastException.
        /// </summary>
        private T GetData<T>(DataObject toGetData, SchemaBase propSchema, T defaultValue)
        {
            var foundValue = (from dataValue in toGetData.DataValues where dataValue.Name == propSchema.SchemaName 
                              select dataValue.GetData(propSchema.SchemaType)).FirstOrDefault();
            if (foundValue == null)
            {
                return defaultValue;
            }
            return (T) foundValue;
        }

        /// <summary>
        /// Untyped variant used by LoadValues: returns the first matching converted value, or null
        /// when the object has no value for the schema.
        /// </summary>
        private object GetData(DataObject toGetData, SchemaBase propSchema)
        {
            return (from dataValue in toGetData.DataValues where dataValue.Name == propSchema.SchemaName select dataValue.GetData(propSchema.SchemaType)).FirstOrDefault();
        }

        #endregion Methods

        #region Internal Class ProjectData

        /// <summary>
        /// Bucket for everything belonging to one project. The lists are created once and never
        /// replaced, because their setters are private, so references handed to CreateProject and
        /// ImportData stay the same lists that the loaders fill.
        /// </summary>
        private class ProjectData
        {
            internal string ProjectName { get; set; }
            internal IBaseDataProvider ProjectBaseData { get; set; }
            internal IList<CacheTeam> Teams { get; private set; }
            internal IList<CacheMember> Members { get; private set; }
            internal IList<CacheReport> Reports { get; private set; }
            internal IList<CacheIteration> Iterations { get; private set; }
            internal IList<DataObjectIndexEntry<ICacheElement>> WorkItems { get; private set; }

            /// <summary>
            /// Name and base data stay null until LoadProjects sets them, so a bucket created by an
            /// element whose chain points to no project has no ProjectBaseData.
            /// </summary>
            internal ProjectData()
            {
                Teams = new List<CacheTeam>();
                Members = new List<CacheMember>();
                Reports = new List<CacheReport>();
                Iterations = new List<CacheIteration>();
                WorkItems = new List<DataObjectIndexEntry<ICacheElement>>();
            }
        }

        #endregion
    }
}
