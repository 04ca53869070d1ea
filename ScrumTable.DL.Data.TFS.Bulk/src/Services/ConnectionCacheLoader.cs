/*
 * Builds a CacheContext snapshot of the Team Foundation projects that every configured connection
 * may access, and passes it to a callback. LoadData starts LoadDataAsync through AsyncCall. That
 * method first authenticates each connection and narrows the list of authorized project ids, then
 * connects with the selected connection, reads portal and reporting registrations, and creates the
 * member loader. Finally it walks the projects, mapping the task, user story and bug schemata onto
 * each project's work item types, fields and workflows, and loads teams and members. Properties
 * set in these early steps are read by the later ones, so the order of calls matters. Any
 * exception reaches the callback as a result with null data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Net;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation.Utils;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    /// <summary>
    /// Loads the cached data for the specified connection
    /// </summary>
    internal class ConnectionCacheLoader
    {
        #region Constants
        
        /// <summary>
        /// The attribute key to load whether a work item types has a strict workflow
        /// </summary>
        private const string StrictWorkflowSchemaAttribute = "IsStrictWorkflow";

        #endregion

        #region Data fields

        /// <summary>
        /// Enumerated to authenticate every connection; Selected supplies the connection used for
        /// loading, and Contains decides each member's configured-account flag.
        /// </summary>
        private readonly ConnectionInformationManager _connectionCtx;
        private readonly Uri _backEndSystemUri;
        private readonly ScrumTableV1Schema _schema;
        /// <summary>
        /// Together with _loadReportingData, decides in InitRegistrationEntries whether
        /// registrations are read from the server or replaced by empty dictionaries.
        /// </summary>
        private readonly bool _loadPortalData;
        private readonly bool _loadReportingData;

        #endregion
        #region Members

        /// <summary>
        /// Data structure so we can determine which projects should be loaded, inclusive there hierarchy structure
        /// </summary>
        private IDictionary<string, ServiceRegistration> ProjectPortalRegistrations { get; set; }

        /// <summary>
        /// Reporting service registrations keyed by project name; an empty dictionary when
        /// reporting data is not loaded, so every project then gets ServiceRegistration.Empty.
        /// </summary>
        private IDictionary<string, ServiceRegistration> RsProjectRegistrations { get; set; }

        /// <summary>
        /// Set by InitMemberLoader before LoadProjects runs; ConvertToMembersList needs it to
        /// resolve the allowed assignee values into identities.
        /// </summary>
        protected TfsMemberLoader MemberLoader { get; set; }

        /// <summary>
        /// Data structure that holds all array/list values of our current schema structure
        /// </summary>
        private IList<SchemaBase> WorkItemTypeSchemata
        {
            // Creates a new array on each read, in the fixed order task, user story, bug. Its
            // Count of 3 is the number of types a project must map before it is loaded.
            get
            {
                return new SchemaBase[] { _schema.TaskSchema, 
                                          _schema.UserStorySchema, 
                                          _schema.BugSchema 
                                      };
            }
        }

        /// <summary>
        /// Filled from the first connection and only narrowed by later ones, so it ends as the ids
        /// every connection can access.
        /// </summary>
        private IList<int> AuthorizedProjectIds { set; get; }

        #endregion

        /// <summary>
        /// Pairs a schema with the TFS work item type whose name equals the schema's mapped name.
        /// </summary>
        private class WorkItemTypeInfo
        {
            internal SchemaBase TypeSchema
            {
                get;
                set;
            }

            internal WorkItemType WiType
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Only stores its arguments after the null checks; no server call happens until LoadData.
        /// </summary>
        internal ConnectionCacheLoader(ConnectionInformationManager connectionCtx, Uri backEndSystemUri, ScrumTableV1Schema schema, bool loadPortalData, bool loadReportingData)
        {
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");
            PreCondition.AssertNotNull(backEndSystemUri, "backEndSystemUri");
            PreCondition.AssertNotNull(schema, "schema");

            _connectionCtx = connectionCtx;
            _backEndSystemUri = backEndSystemUri;
            _schema = schema;
            _loadPortalData = loadPortalData;
            _loadReportingData = loadReportingData;
        }

        /// <summary>
        /// Returns once the call is started; the CacheContext or the exception arrives through the
        /// callback as a DataResult&lt;CacheContext&gt;.
        /// </summary>
        public void LoadData(AsyncCallback callback)
        {
            AsyncCall<AsyncCallback> load = new AsyncCall<AsyncCallback>(LoadDataAsync);
            load.Execute(callback);
        }

        /// <summary>
        /// Team ids come from the list length before each add, so teams get 0, 1, 2 in query order.
        /// memberByTeamIdx maps a member's unique id to the identity of the first team it was seen
        /// in and the display names of all its teams; a member of teams A and B gets A's identity
        /// and the list [A, B].
        /// </summary>
        private void LoadMemberList(ref IList<CacheTeam> teamListToInit,  ref IList<CacheMember> memberListToInit, TfsServerWrapper tfsInstance, CacheContext dataContext, Project project)
        {
            teamListToInit = new List<CacheTeam>();

            IDictionary<string, Pair<TeamFoundationIdentity, IList<string>>> memberByTeamIdx = new Dictionary<string, Pair<TeamFoundationIdentity, IList<string>>>();
            foreach (TeamFoundationTeam team in tfsInstance.TfsTeamService.QueryTeams(project.Uri.ToString()))
            {
                teamListToInit.Add(dataContext.ElementFactory.CreateTeam(teamListToInit.Count, team.Name, team.Identity.DisplayName));
                // Expanded membership is queried, and QueryMembers drops groups and identities
                // without a unique id.
                foreach (TeamFoundationIdentity member in QueryMembers(team.GetMembers(tfsInstance.NativeConnection, MembershipQuery.Expanded)))
                {
                    if (!memberByTeamIdx.ContainsKey(member.GetUniqueId()))
                    {
                        memberByTeamIdx[member.GetUniqueId()] = new Pair<TeamFoundationIdentity, IList<string>>(team.Identity, new List<string>());
                    }
                    memberByTeamIdx[member.GetUniqueId()].Right.Add(team.Identity.DisplayName);
                }
            }

            memberListToInit = ConvertToMembersList(memberByTeamIdx, dataContext, project);
        }

        /// <summary>
        /// The member list is built from the allowed values of the user story member field, not
        /// from team membership; the team index only supplies team names for matching ids.
        /// </summary>
        private IList<CacheMember> ConvertToMembersList(IDictionary<string, Pair<TeamFoundationIdentity, IList<string>>> memberByTeamIdx, CacheContext dataContext, Project project)
        {
            IList<CacheMember> result = new List<CacheMember>();

            int count = 0;
            foreach (TeamFoundationIdentity identity in QueryMembers(MemberLoader.GetMembers(GetAssignedToValues(project))))
            {
                // Member ids start at 1 and come from a running counter. Team names are
                // attached only for members that appear in some team; others get null. The flag
                // marks identities that are one of the configured accounts.
                result.Add(dataContext.ElementFactory.CreateMember(++count, identity.DisplayName, identity.GetAttribute(IdentityAttributeTags.MailAddress, String.Empty), identity.GetAttribute(IdentityAttributeTags.AccountName, String.Empty), identity.GetAttribute(IdentityAttributeTags.Domain, String.Empty), identity.GetUniqueId(), _connectionCtx.Contains(identity.GetUniqueId()), memberByTeamIdx.ContainsKey(identity.GetUniqueId()) ? memberByTeamIdx[identity.GetUniqueId()].Right : null));
            }
            return result;
        }

        /// <summary>
        /// Keeps only non-container identities that have a unique id, so groups never become
        /// members or team entries.
        /// </summary>
        private IEnumerable<TeamFoundationIdentity> QueryMembers(IEnumerable<TeamFoundationIdentity> toFillIn)
        {
            return toFillIn.Where(identity => !identity.IsContainer && identity.GetUniqueId() != null);
        }

        /// <summary>
        /// PrepareConnectionInfoAndProjects must run before LoadProjects, which reads
        /// AuthorizedProjectIds; the registrations and MemberLoader are set next because project
        /// loading reads them.
        /// </summary>
        private void LoadDataAsync(AsyncCallback callback)
        {
            try
            {
                PrepareConnectionInfoAndProjects();

                // The wrapper is disposed when loading finishes or throws; the catch below then
                // reports the failure.
                using (TfsServerWrapper tfsInstance = new TfsConnector(_connectionCtx.Selected, _backEndSystemUri).Connect())
                {
                    InitRegistrationEntries(tfsInstance);
                    InitMemberLoader(tfsInstance);
                    callback(new DataResult<CacheContext>(LoadProjects(tfsInstance)));
                }
            }
            catch(Exception ex)
            {
                callback(new DataResult<CacheContext>(null, ex));
            }
        }

        /// <summary>
        /// Initialize the available authorizations and the list of projects
        /// </summary>
        private void PrepareConnectionInfoAndProjects()
        {
            // Reset on each call so ids from an earlier load do not remain.
            AuthorizedProjectIds = new List<int>();

            // Worked example: if the first connection can access projects {1, 2, 3} and the second
            // {2, 3, 4}, the list ends as {2, 3}.
            bool isFirstServer = true;
            foreach (ConnectionInformation connection in _connectionCtx)
            {
                TfsServerWrapper tfsInstance = new TfsServerWrapper(connection, _backEndSystemUri);
                try
                {
                    tfsInstance.EnsureAuthenticated();
                    // Records the authenticated identity's unique id on the connection entry.
                    connection.BackEndId = tfsInstance.AuthorizedIdentity.GetUniqueId();
                    if (isFirstServer)
                    {
                        tfsInstance.WorkItems.Projects.ForEachProjectWithAuthority(p => AuthorizedProjectIds.Add(p.Id));
                    }
                    else
                    {
                        CheckProjectRightsForMember(tfsInstance);
                    }
                }
                finally
                {
                    // Each per-connection wrapper is disposed even when authentication fails; the
                    // exception still propagates to LoadDataAsync.
                    if (tfsInstance != null) tfsInstance.Dispose();
                }
                isFirstServer = false;
            }
        }

        private void CheckProjectRightsForMember(TfsServerWrapper teamFoundationServer)
        {
            // Walks backwards so RemoveAt does not shift indices that are still to be checked.
            for(int i = AuthorizedProjectIds.Count - 1; i > -1; i--)
            {
                if (!HasProjectRightForMember(teamFoundationServer, i))
                {
                    AuthorizedProjectIds.RemoveAt(i);
                }
            }
        }

        private bool HasProjectRightForMember(TfsServerWrapper teamFoundationServer, int projectIndex)
        {
            // Queries the projects with authority again for each index and checks whether one has
            // the id at that position.
            return teamFoundationServer.WorkItems.Projects.GetProjectsWithAuthority().Where(project => project.Id == AuthorizedProjectIds[projectIndex]).FirstOrDefault() != null;
        }

        private void InitRegistrationEntries(TfsServerWrapper tfsInstance)
        {
            TfsRegistrationLoader regLoader = new TfsRegistrationLoader(tfsInstance.Registrations);

            // With portal loading off, an empty dictionary makes GetWssService return
            // ServiceRegistration.Empty for every project.
            if (_loadPortalData)
            {
                ProjectPortalRegistrations = regLoader.GetSharepointServerUris();
            }
            else
            {
                ProjectPortalRegistrations = new Dictionary<string, ServiceRegistration>(0);
            }

            if (_loadReportingData)
            {
                RsProjectRegistrations = regLoader.GetReportingServerUris();
            }
            else
            {
                RsProjectRegistrations = new Dictionary<string, ServiceRegistration>(0);
            }
        }

        private void InitMemberLoader(TfsServerWrapper tfsInstance)
        {
            MemberLoader = new TfsMemberLoader(tfsInstance.IdentityManagement);
        }

        /// <summary>
        /// A project is kept only if its id is authorized, its store reports links available, and
        /// all three work item types load; teams and members are queried only for kept projects,
        /// and all are imported at once.
        /// </summary>
        private CacheContext LoadProjects(TfsServerWrapper tfsInstance)
        {
            CacheContext dataContext = new CacheContext(_schema);

            IList<CacheProject> projects = new List<CacheProject>(tfsInstance.WorkItems.Projects.Count);
            foreach (Project project in tfsInstance.WorkItems.Projects)
            {
                if(AuthorizedProjectIds.Contains(project.Id) && TfsLinkHandler.LinksAvaiable(project.Store))
                {
                    IList<CacheWorkItemType> loadedWorkItemTypes = LoadWorkItemTypes(dataContext, project);
                    if (loadedWorkItemTypes != null)
                    {
                        IList<CacheMember> memberListToInit = null;
                        IList<CacheTeam> teamListToInit = null;
                        LoadMemberList(ref teamListToInit, ref memberListToInit, tfsInstance, dataContext, project);

                        projects.Add(dataContext.ElementFactory.CreateProject(project.Id, project.Name, GetWssService(project), GetRsService(project), teamListToInit, memberListToInit, loadedWorkItemTypes));
                    }
                }
            }

            dataContext.Import(projects);
            return dataContext;
        }

        /// <summary>
        /// Looks the registration up by project name and returns ServiceRegistration.Empty when
        /// none exists.
        /// </summary>
        private ServiceRegistration GetWssService(Project project)
        {
            if (!ProjectPortalRegistrations.ContainsKey(project.Name))
            {
                return ServiceRegistration.Empty;
            }
            return ProjectPortalRegistrations[project.Name];
        }

        private ServiceRegistration GetRsService(Project project)
        {
            if (!RsProjectRegistrations.ContainsKey(project.Name))
            {
                return ServiceRegistration.Empty;
            }
            return RsProjectRegistrations[project.Name];
        }

        /// <summary>
        /// Reads all users that are allowed to be assigned to work items
        /// </summary>
        /// <param name="project">the current TFS project</param>
        private ICollection<string> GetAssignedToValues(Project project)
        {
            // Called only after LoadWorkItemTypes succeeded, so the user story type is known to
            // exist; its allowed values are turned into strings for MemberLoader.
            return project.WorkItemTypes[_schema.UserStorySchema.SchemaMappedName].FieldDefinitions[_schema.UserStorySchema.MemberId.SchemaMappedName].AllowedValues.Convert(value => value.ToString());
        }

        /// <summary>
        /// Loads the work item types from the database and create the available element hierarchy
        /// </summary>
        /// <param name="project">the current TFS project</param>
        private IList<CacheWorkItemType> LoadWorkItemTypes(CacheContext dataContext, Project project)
        {
            // Expected count, 3 for task, user story and bug.
            int workItemTypes = WorkItemTypeSchemata.Count;
            IList<WorkItemTypeInfo> tfsWorkItemTypes = RetrieveTfsWiTypes(project);
            IList<CacheWorkItemType> result = new List<CacheWorkItemType>(workItemTypes);
            // If any type is not found, the loop is skipped and the empty result fails the count
            // check below.
            if (tfsWorkItemTypes.Count == workItemTypes)
            {
                foreach (WorkItemTypeInfo wiTypeInfo in tfsWorkItemTypes)
                {
                    CacheWorkItemType wiType = LoadWorkItemType(dataContext, wiTypeInfo);
                    if (wiType != null)
                    {
                        result.Add(wiType);
                    }
                }
            }
            // Returns null unless every type loaded; for example, a project lacking the bug type
            // yields 2 of 3, so null and the project is skipped.
            if (result.Count != workItemTypes)
            {
                return null;
            }
            return result;
        }

        private IList<WorkItemTypeInfo> RetrieveTfsWiTypes(Project project)
        {
            IList<WorkItemTypeInfo> result = new List<WorkItemTypeInfo>();
            foreach(SchemaBase schema in WorkItemTypeSchemata)
            {
                // A schema with no mapped name counts as not found.
                if (!String.IsNullOrEmpty(schema.SchemaMappedName) && project.WorkItemTypes.Contains(schema.SchemaMappedName))
                {
                    result.Add(new WorkItemTypeInfo {TypeSchema = schema, WiType = project.WorkItemTypes[schema.SchemaMappedName]});
                }
            }
            return result;
        }

        private CacheWorkItemType LoadWorkItemType(CacheContext dataContext, WorkItemTypeInfo wiTypeInfo)
        {
            // A type needs a State schema and a matching TFS field; without either it returns
            // null, which makes LoadWorkItemTypes reject the whole project.
            if (wiTypeInfo.TypeSchema["State"] == null)
            {
                return null;
            }
            if (!wiTypeInfo.WiType.FieldDefinitions.Contains(wiTypeInfo.TypeSchema["State"].SchemaMappedName))
            {
                return null;
            }

            TfsWiTypeReader typeReader = new TfsWiTypeReader(wiTypeInfo.WiType);
            // If the schema does not set IsStrictWorkflow, the workflow is treated as strict
            // (default true).
            CacheWorkflow workflow = dataContext.ElementFactory.CreateWorkflow(LoadTransitions(dataContext, typeReader), wiTypeInfo.TypeSchema["State"], wiTypeInfo.TypeSchema.TryGetProperty<bool>(StrictWorkflowSchemaAttribute, true));
            // The workflow is built first because LoadFieldDef compares each field against its
            // state schema and uses its transition start.
            IList<CacheFieldDefinition> fieldDefinitions = LoadFieldDefs(dataContext, wiTypeInfo.TypeSchema, wiTypeInfo.WiType.FieldDefinitions, typeReader, workflow);
            if (fieldDefinitions != null)
            {
                CacheWorkItemType result = dataContext.ElementFactory.CreateWorkItemType(wiTypeInfo.WiType.Name, wiTypeInfo.TypeSchema, fieldDefinitions, workflow);
                // A work item type that is not valid is dropped as null, which also rejects the
                // project.
                if (result.IsValid)
                {
                    return result;
                }
            }
            return null;
        }

        private IEnumerable<CacheTransition> LoadTransitions(CacheContext dataContext, TfsWiTypeReader typeReader)
        {
            // Each TFS workflow transition becomes a cache transition with the same From and To
            // states.
            return typeReader.GetWorkflowTransitions().Convert(trans => dataContext.ElementFactory.CreateTransition(trans.From, trans.To));
        }

        private IList<CacheFieldDefinition> LoadFieldDefs(CacheContext dataContext, SchemaBase typeSchema, FieldDefinitionCollection defs, TfsWiTypeReader typeReader, CacheWorkflow workflow)
        {
            IDictionary<SchemaBase, FieldDefinition> fieldDefinitionMapByRef = new Dictionary<SchemaBase, FieldDefinition>();
            IDictionary<SchemaBase, FieldDefinition> fieldDefinitionMapByName = new Dictionary<SchemaBase, FieldDefinition>();
            // The first map matches TFS fields to schemata by reference name, the second by
            // display name; fields matching no schema are ignored.
            LoadFieldDefMapBy(fieldDefinitionMapByRef, defs, def => !typeSchema.ContainsSchema(def.ReferenceName, true) ? null : typeSchema[def.ReferenceName, true]);
            LoadFieldDefMapBy(fieldDefinitionMapByName, defs, def => !typeSchema.ContainsSchema(def.Name) ? null : typeSchema[def.Name]);
            IDictionary<SchemaBase, FieldDefinition> finalFieldDefinitionMap = ValidateFieldDefMapIntegrity(fieldDefinitionMapByRef, fieldDefinitionMapByName, typeSchema);

            return finalFieldDefinitionMap.Convert(mappedFieldPair => LoadFieldDef(dataContext, mappedFieldPair.Value, mappedFieldPair.Key, typeReader, workflow));
        }

        private IDictionary<SchemaBase, FieldDefinition> ValidateFieldDefMapIntegrity(IDictionary<SchemaBase, FieldDefinition> fieldDefinitionMapByRef, IDictionary<SchemaBase, FieldDefinition> fieldDefinitionMapByName, SchemaBase typeSchema)
        {
            IDictionary<SchemaBase, FieldDefinition> resultMap = new Dictionary<SchemaBase, FieldDefinition>();

            // Name matches are written first and reference matches second, so when both map one
            // schema to different fields the reference-name match wins.
            fieldDefinitionMapByName.ForEach(fieldNamePair => { resultMap[fieldNamePair.Key] = fieldNamePair.Value; });
            fieldDefinitionMapByRef.ForEach(fieldRefPair => { resultMap[fieldRefPair.Key] = fieldRefPair.Value; });
            
            // Schemata matched by neither name are only logged; they get no field definition and
            // the load continues.
            foreach(SchemaBase schema in typeSchema.Schemata)
            {
                if(!resultMap.ContainsKey(schema))
                {
                    Logger<ConnectionCacheLoader>.WarnFormat(Resources.LogConCacheLdrFieldDefNotFound, schema.SchemaFullName, schema.SchemaMappedName);
                }
            }
            return resultMap;
        }

        private void LoadFieldDefMapBy( IDictionary<SchemaBase, FieldDefinition> fieldDefinitionMap, FieldDefinitionCollection defs, Func<FieldDefinition, SchemaBase> toMapField)
        {
            foreach (FieldDefinition def in defs)
            {
                SchemaBase fieldSchema = toMapField(def);
                if (fieldSchema != null)
                {
                    // The first TFS field matching a schema is kept; later fields matching the
                    // same schema are logged and ignored.
                    if (!fieldDefinitionMap.ContainsKey(fieldSchema))
                    {
                        fieldDefinitionMap[fieldSchema] = def;
                    }
                    else
                    {
                        Logger<ConnectionCacheLoader>.WarnFormat(Resources.LogConCacheLdrDuplicateFieldDef, fieldSchema.SchemaFullName, def.Name);
                    }
                }
            }
        }

        private CacheFieldDefinition LoadFieldDef(CacheContext dataContext, FieldDefinition def, SchemaBase fieldSchema, TfsWiTypeReader typeReader, CacheWorkflow workflow)
        {
            // The TFS field type is parsed by its string name into a DataType, whose CLR type is
            // used to convert the allowed values and the default value.
            DataType fieldDataType = DataTypeConverter.ParseDataType(def.FieldType.ToString());
            Type fieldType = fieldDataType.ToClassType();
            // The state field takes the workflow's transition start as its default value; every
            // other field reads its default from the type reader.
            if (fieldSchema == workflow.StateSchema)
            {
                return dataContext.ElementFactory.CreateFieldDefinition(def.Id, def.Name, fieldSchema, fieldDataType, def.AllowedValues.Convert(value => ObjectUtil.ChangeType(value, fieldType)), workflow.TransitionStart);
            }
            return dataContext.ElementFactory.CreateFieldDefinition(def.Id, def.Name, fieldSchema, fieldDataType, def.AllowedValues.Convert(value => ObjectUtil.ChangeType(value, fieldType)), typeReader.GetDefaultFieldValue(fieldSchema.SchemaMappedName, fieldType));
        }
    }
}
