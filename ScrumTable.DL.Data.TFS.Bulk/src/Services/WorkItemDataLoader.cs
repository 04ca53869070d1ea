/*
 * Turns server work items into cache work items in two steps. QueryWorkItemTokens runs one query
 * for the ids of a type in a project and makes a token for each id. LoadWorkItemByToken later
 * fetches the item by the token's id and stores the built cache item in the token's Result.
 * LoadWorkItem does the conversion, and every cache object it makes comes from the element factory
 * given at construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    /// <summary>
    /// Reads the work items of a project from the server into cache work items: the values of
    /// the type's fields, the iteration, the parent and child links and the attachments.
    /// </summary>
    internal class WorkItemDataLoader
    {
        private const string QueryWorkItemsOfType = "SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] = @type";

        private readonly CacheElementFactory _elementFactory;

        internal WorkItemDataLoader(CacheElementFactory elementFactory)
        {
            PreCondition.AssertNotNull(elementFactory, "elementFactory");
            _elementFactory = elementFactory;
        }

        /// <summary>
        /// A load token for each work item of the project with the given type name, by work item id.
        /// </summary>
        internal IDictionary<int, WorkItemDataLoadToken<T>> QueryWorkItemTokens<T>(WorkItemStore store, CacheProject project, string workItemTypeName)
        {
            PreCondition.AssertNotNull(store, "store");
            PreCondition.AssertNotNull(project, "project");

            // Looked up once and shared by every token, so all tokens of one call carry the same
            // type.
            CacheWorkItemType type = project.WorkItemTypes.TryGetByName(workItemTypeName);
            IDictionary parameters = new Hashtable { { "project", project.Name }, { "type", workItemTypeName } };
            // Each key of the query result is both the dictionary key and the token's reference,
            // which LoadWorkItemByToken later passes on as the work item id.
            return store.QueryWorkItemsAndIndex(new WiqlQueryBuilder(QueryWorkItemsOfType), parameters)
                .ToDictionary(pair => pair.Key, pair => new WorkItemDataLoadToken<T>(pair.Key, type));
        }

        internal void LoadWorkItemByToken(WorkItemStore store, WorkItemDataLoadToken<CacheWorkItem> token)
        {
            PreCondition.AssertNotNull(token, "token");
            // The token is filled in place, and its caller reads the cache work item from Result.
            token.Result = LoadWorkItemById(store, token.Reference, token.Type);
        }

        internal CacheWorkItem LoadWorkItemById(WorkItemStore store, int id, CacheWorkItemType type)
        {
            PreCondition.AssertNotNull(store, "store");
            return LoadWorkItem(store.GetWorkItem(id), type);
        }

        internal CacheWorkItem LoadWorkItem(WorkItem workItem, CacheWorkItemType type)
        {
            PreCondition.AssertNotNull(workItem, "workItem");
            PreCondition.AssertNotNull(type, "type");

            IDictionary<string, object> values = new Dictionary<string, object>();
            // Only fields that are neither predefined nor injected by the schema go into the value
            // table; name, state, description and member are passed separately below.
            foreach (CacheFieldDefinition field in type.NonPredefinedFieldDefinitions.Where(field => !field.IsSchemaInjected))
            {
                object value = workItem.TryGetValue<object>(field.Schema, null);
                // A missing value stays null; any other value is converted to the field's declared
                // type and stored under its mapped name, so a later field with the same mapped
                // name overwrites an earlier one.
                values[field.Schema.SchemaMappedName] = (value == null) ? null : value.ChangeType(field.FieldType);
            }

            // The project's root iteration is the backlog, which the cache knows as no iteration.
            int iterationId = (workItem.IterationId == workItem.Project.Id) ? -1 : workItem.IterationId;

            // Fields the item lacks fall back: name and member to an empty string, state to the
            // workflow's start state, and description to null; revisions are left empty.
            return _elementFactory.CreateWorkItem(
                type,
                workItem.Id,
                workItem.TryGetValue(type.NameField.Schema, string.Empty),
                workItem.Revision,
                iterationId,
                workItem.TryGetValue(type.StateField.Schema, type.Workflow.TransitionStart),
                workItem.TryGetValue(type.DescriptionField.Schema, (string)null),
                workItem.TryGetValue(type.MemberIdField.Schema, string.Empty),
                values,
                LoadLinks(workItem, TfsLinkHandler.ParentLinkTypeName),
                LoadLinks(workItem, TfsLinkHandler.ChildLinkTypeName),
                workItem.Attachments.Cast<Attachment>().Select(
                    attachment => _elementFactory.CreateAttachment(attachment.Name, TfsAttachment.TryGetIdFromAttachmentUri(attachment), attachment.Comment, attachment.Uri)).ToList(),
                new CacheWorkItemRevision[0]);
        }

        private IList<CacheWorkItemLink> LoadLinks(WorkItem workItem, string linkTypeName)
        {
            // Keeps only links whose end has the given immutable name: for an item with a forward
            // hierarchy link to 42 and a reverse one to 7, the child list is [42] and the parent
            // list is [7].
            return workItem.WorkItemLinks.Cast<WorkItemLink>()
                .Where(link => link.LinkTypeEnd.ImmutableName == linkTypeName)
                .Select(link => _elementFactory.CreateWorkItemLink(link.TargetId))
                .ToList();
        }
    }
}
