/*
 * Maps the fields of the bug schema onto a cached work item. Name, description, state and assigned
 * member go to the work item's own properties. Ranking and severity are stored in its value
 * indexer under the field's mapped name. Each getter and setter receives the schema of the field
 * being accessed.
 */
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// A bug, read and written through the bug schema.
    /// </summary>
    internal class BugDataObject : WorkItemDataObjectBase<BugSchema>
    {
        protected sealed override BugSchema TypedSchema
        {
            get { return ScrumTableSchema.BugSchema; }
        }

        internal BugDataObject(DataAccessObjectBase parent, CacheWorkItem workItem) : base(parent, workItem)
        {
            NameSchemaMappings.Add(TypedSchema.Name, GetName, SetName);
            NameSchemaMappings.Add(TypedSchema.Description, GetDescription, SetDescription);
            NameSchemaMappings.Add(TypedSchema.State, GetState, SetState);
            NameSchemaMappings.Add(TypedSchema.MemberId, GetMemberId, SetMemberId);
            // Ranking and Severity share one getter/setter pair, which uses the schema argument to
            // pick the entry. For example, setting Severity writes
            // WorkItem[TypedSchema.Severity.SchemaMappedName].
            NameSchemaMappings.Add(TypedSchema.Ranking, GetValue, SetValue);
            NameSchemaMappings.Add(TypedSchema.Severity, GetValue, SetValue);
        }

        private object GetName(SchemaBase schema)
        {
            return WorkItem.Name;
        }

        private void SetName(SchemaBase schema, object value)
        {
            WorkItem.Name = (string)value;
        }

        private object GetDescription(SchemaBase schema)
        {
            return WorkItem.Description;
        }

        private void SetDescription(SchemaBase schema, object value)
        {
            WorkItem.Description = (string)value;
        }

        private object GetState(SchemaBase schema)
        {
            return WorkItem.State;
        }

        private void SetState(SchemaBase schema, object value)
        {
            WorkItem.State = (string)value;
        }

        private object GetMemberId(SchemaBase schema)
        {
            // The assigned member is kept as an id chain, so the setter needs a
            // ValueChain<string>; any other type fails the cast.
            return WorkItem.AssignedToMemberChain;
        }

        private void SetMemberId(SchemaBase schema, object value)
        {
            WorkItem.AssignedToMemberChain = (ValueChain<string>)value;
        }

        private object GetValue(SchemaBase schema)
        {
            // Works for any field whose mapped name is a value key of the work item. Another such
            // field needs only one more mapping line in the constructor.
            return WorkItem[schema.SchemaMappedName];
        }

        private void SetValue(SchemaBase schema, object value)
        {
            WorkItem[schema.SchemaMappedName] = value;
        }
    }
}
