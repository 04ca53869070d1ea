/*
 * Creates every kind of element of the data cache. Elements built from a back-end id get their
 * unique id from ToUniqueId: an id of 0 or more becomes its invariant decimal string, and a
 * negative one becomes a new GUID string. Reports, links, types, workflows, transitions and
 * generic field definitions always get a new GUID. Work items and attachments go through the
 * overridable ToUniqueId<T>, so a derived factory can choose their unique ids by type. The factory
 * also derives workflow transitions from an ordered list of states, and field definitions from
 * schemas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Common.Net;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// Creates the elements of the data cache. An element loaded with a back-end id gets it as
    /// its unique id; one without (id -1) gets a new one.
    /// </summary>
    public class CacheElementFactory
    {
        /// <summary>
        /// The category of the elements of a type, under which their identities are kept.
        /// </summary>
        public static string GetCategoryByType(Type elementType)
        {
            // Only the type's simple name is used, so two element types with the same name in
            // different namespaces share one category.
            return elementType.Name;
        }

        public CacheProject CreateProject(int id, string name, ServiceRegistration projectPortal, ServiceRegistration reportingPortal, IEnumerable<CacheTeam> teams, IEnumerable<CacheMember> members, IEnumerable<CacheWorkItemType> workItemTypes)
        {
            // A null name becomes empty. Id 42 gives the unique id "42"; id -1 gives a new GUID.
            return new CacheProject(ToUniqueId(id), id, name ?? string.Empty, projectPortal, reportingPortal, teams, members, workItemTypes);
        }

        public CacheTeam CreateTeam(int id, string name, string referenceName)
        {
            return new CacheTeam(ToUniqueId(id), id, name, referenceName);
        }

        public CacheMember CreateMember(int id, string displayName, string mailAddress, string accountName, string domain, string backEndId, bool hasLogInData, IEnumerable<string> teams)
        {
            return new CacheMember(ToUniqueId(id), id, displayName, mailAddress, accountName, domain, backEndId, hasLogInData, teams);
        }

        public CacheIteration CreateIteration(string uniqueId, int id, double orderIndex, string name, string path, DateTime startTime, DateTime endTime)
        {
            // Iterations take their unique id from the caller rather than deriving it from the id.
            return new CacheIteration(uniqueId, id, orderIndex, name, path, startTime, endTime);
        }

        public CacheReport CreateReport(string name, string path, Uri fullPath, string postCommandArguments, IEnumerable<CacheFieldDefinition<NamedValue>> fieldDefinitions)
        {
            return new CacheReport(NewUniqueId(), name ?? string.Empty, path, fullPath, postCommandArguments, fieldDefinitions);
        }

        public CacheAttachment CreateAttachment(string name, int id, string description, Uri uri)
        {
            return new CacheAttachment(ToUniqueId<CacheAttachment>(id), id, name, description, uri);
        }

        /// <summary>
        /// A new work item of the given type, in the type's first state.
        /// </summary>
        public CacheWorkItem CreateWorkItem(CacheWorkItemType type)
        {
            // Id, revision and iteration id are -1, so the default ToUniqueId<T> gives the item a
            // new GUID. The state is the workflow's TransitionStart.
            return CreateWorkItem(type, -1, string.Empty, -1, -1, type.Workflow.TransitionStart, string.Empty, string.Empty, null, null, null, null, null);
        }

        public CacheWorkItem CreateWorkItem(CacheWorkItemType type, int id, string name, int revision, int iterationId, string state, string description, string assignedMember,
            IDictionary<string, object> values, IEnumerable<CacheWorkItemLink> parentLinks, IEnumerable<CacheWorkItemLink> childLinks, IEnumerable<CacheAttachment> attachments, IEnumerable<CacheWorkItemRevision> revisions)
        {
            // Goes through ToUniqueId<CacheWorkItem> rather than the static ToUniqueId, so an
            // override can decide work item unique ids.
            return new CacheWorkItem(ToUniqueId<CacheWorkItem>(id), type, id, name, revision, iterationId, state, description, assignedMember, values, parentLinks, childLinks, attachments, revisions);
        }

        /// <summary>
        /// A link to the work item of the given back-end id.
        /// </summary>
        public CacheWorkItemLink CreateWorkItemLink(int relatedId)
        {
            // The link gets a new GUID of its own; relatedId identifies the linked work item, not
            // the link.
            return new CacheWorkItemLink(NewUniqueId(), relatedId);
        }

        public CacheWorkItemLink CreateWorkItemLink(int relatedId, string relatedUniqueId)
        {
            return new CacheWorkItemLink(NewUniqueId(), relatedId, relatedUniqueId);
        }

        public CacheWorkItemType CreateWorkItemType(string typeName, SchemaBase schema, IEnumerable<CacheFieldDefinition> fieldDefinitions, CacheWorkflow workflow)
        {
            // The given field definitions are first completed from the schema by
            // LoadFieldDefinitionsFromSchema, using this factory.
            return new CacheWorkItemType(NewUniqueId(), typeName, schema, CacheWorkItemType.LoadFieldDefinitionsFromSchema(this, schema, fieldDefinitions), workflow);
        }

        public CacheWorkflow CreateWorkflow(IEnumerable<CacheTransition> transitions, SchemaBase stateSchema, bool isStrict = false)
        {
            return new CacheWorkflow(NewUniqueId(), transitions, stateSchema, isStrict);
        }

        public CacheTransition CreateTransition(string from, string to)
        {
            return new CacheTransition(NewUniqueId(), from, to);
        }

        /// <summary>
        /// The transitions through the given states in their order: into the first state, and from
        /// each state to the next and back.
        /// </summary>
        public IEnumerable<CacheTransition> CreateTransitions(IEnumerable states)
        {
            // Each state is converted with Convert.ToString in the invariant culture, and a null
            // argument gives no states and so no transitions. For the states New, Active, Done the
            // result is ""→New, New→Active, Active→New, Active→Done, Done→Active. That is five
            // transitions, 2n−1 for n states.
            IList<string> stateNames = (states ?? new object[0]).Cast<object>().Select(state => Convert.ToString(state, CultureInfo.InvariantCulture)).ToList();
            IList<CacheTransition> transitions = new List<CacheTransition>();
            if (stateNames.Count > 0)
            {
                // The transition from the empty string is the way into the first state.
                transitions.Add(CreateTransition(string.Empty, stateNames[0]));
            }
            for (int i = 1; i < stateNames.Count; ++i)
            {
                transitions.Add(CreateTransition(stateNames[i - 1], stateNames[i]));
                transitions.Add(CreateTransition(stateNames[i], stateNames[i - 1]));
            }
            return transitions;
        }

        /// <summary>
        /// The field of a work item type as its schema describes it.
        /// </summary>
        public CacheFieldDefinition CreateFieldDefinition(SchemaBase schema)
        {
            // Id -1 gives the field a new GUID. The data type comes from the schema type through
            // TryToDataType, and the allowed and default values come from the schema. The result
            // is flagged as schema injected.
            CacheFieldDefinition field = CreateFieldDefinition(-1, schema.SchemaDisplayName, schema, DataTypeConverter.TryToDataType(schema.SchemaType), schema.SchemaAllowedValues, schema.SchemaDefaultValue);
            field.IsSchemaInjected = true;
            return field;
        }

        public CacheFieldDefinition CreateFieldDefinition(string displayName, SchemaBase schema, DataType dataType, IEnumerable allowedValues, object defaultValue)
        {
            return CreateFieldDefinition(-1, displayName, schema, dataType, allowedValues, defaultValue);
        }

        public CacheFieldDefinition CreateFieldDefinition(int id, string displayName, SchemaBase schema, DataType dataType, IEnumerable allowedValues = null, object defaultValue = null)
        {
            // The field's name and mapped name come from the schema, while the display name comes
            // from the argument.
            return new CacheFieldDefinition(ToUniqueId(id), id, schema.SchemaName, schema.SchemaMappedName, displayName, schema, dataType, allowedValues, defaultValue, null);
        }

        public CacheFieldDefinition<T> CreateFieldDefinition<T>(string name, string displayName, DataType dataType, T defaultValue, IEnumerable<T> allowedValues, IEnumerable<T> suggestedValues = null)
        {
            return new CacheFieldDefinition<T>(NewUniqueId(), name, displayName, dataType, defaultValue, allowedValues, suggestedValues);
        }

        /// <summary>
        /// The unique id of an element of type T with the given back-end id.
        /// </summary>
        protected virtual string ToUniqueId<T>(int id)
        {
            // By default the element type plays no part, and the result is that of the non-generic
            // ToUniqueId.
            return ToUniqueId(id);
        }

        private static string ToUniqueId(int id)
        {
            // 7 gives "7" and 0 gives "0", so 0 counts as a real back-end id; only negative ids
            // get a new GUID.
            return (id < 0) ? NewUniqueId() : id.ToString(CultureInfo.InvariantCulture);
        }

        internal static string NewUniqueId()
        {
            // Guid.ToString() without a format gives 32 hex digits with hyphens, 36 characters in
            // all.
            return Guid.NewGuid().ToString();
        }
    }
}
