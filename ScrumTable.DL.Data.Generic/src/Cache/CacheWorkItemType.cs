/*
 * Describes one cached work item type through its field definitions, schema and workflow. The four
 * predefined fields (Name, Description, State, MemberId) are looked up by name on every access.
 * All other fields form the non-predefined set, which is also indexed by back-end id once, at
 * construction. IsValid needs all four predefined fields, and the IsUserStory, IsBug and IsTask
 * flags compare the type name with names mapped in the owning context's schema. The static
 * LoadFieldDefinitionsFromSchema extends a field list with definitions for non-custom schema
 * entries that no field covers yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public class CacheWorkItemType : CacheElementBase
    {
        public const string NameFieldName = "Name";
        public const string DescriptionFieldName = "Description";
        public const string StateFieldName = "State";
        public const string MemberIdFieldName = "MemberId";
        public const string IterationIdFieldName = "IterationId";

        public ICacheElementList<CacheFieldDefinition> FieldDefinitions { get; private set; }
        public SchemaBase Schema { get; private set; }
        public CacheFieldDefinition NameField { get { return GetField(NameFieldName); } }
        public CacheFieldDefinition DescriptionField { get { return GetField(DescriptionFieldName); } }
        public CacheFieldDefinition StateField { get { return GetField(StateFieldName); } }
        public CacheFieldDefinition MemberIdField { get { return GetField(MemberIdFieldName); } }
        public CacheWorkflow Workflow { get; private set; }
        /// <summary>
        /// Filters the list again on each read and excludes exactly the four names that the
        /// predefined properties use.
        /// </summary>
        public IEnumerable<CacheFieldDefinition> NonPredefinedFieldDefinitions { get { return FieldDefinitions.Cast<CacheFieldDefinition>().Where(fieldDef => fieldDef.Name != NameFieldName && fieldDef.Name != DescriptionFieldName && fieldDef.Name != StateFieldName && fieldDef.Name != MemberIdFieldName); } }
        public IDictionary<string, CacheFieldDefinition> NonPredefinedFieldDefinitionsIndexed { get; private set; }
        public bool IsUserStory { get { return Name == OwnerContext.Schema.UserStorySchema.SchemaMappedName; } }
        public bool IsBug { get { return Name == OwnerContext.Schema.BugSchema.SchemaMappedName; } }
        public bool IsTask { get { return Name == OwnerContext.Schema.TaskSchema.SchemaMappedName; } }
        /// <summary>
        /// A type that lacks any one of the four predefined fields is invalid.
        /// </summary>
        public bool IsValid { get { return NameField != null && DescriptionField != null && StateField != null && MemberIdField != null; } }

        internal CacheWorkItemType(string uniqueId, string typeName, SchemaBase schema, IEnumerable<CacheFieldDefinition> fieldDefinitions, CacheWorkflow workflow)
            : base(uniqueId, -1, typeName, -1, -1, NameFieldName)
        {
            PreCondition.AssertNotNull(schema, "schema");
            PreCondition.AssertNotNull(workflow, "workflow");

            this.FieldDefinitions = new CacheElementList<CacheFieldDefinition>(fieldDefinitions, this, CacheElementCompareMethod.UniqueId);
            // Built once from the fields passed in and keyed by BackEndId, so later changes to
            // FieldDefinitions do not reach this index.
            this.NonPredefinedFieldDefinitionsIndexed = NonPredefinedFieldDefinitions.Convert(fd => new KeyValuePair<string, CacheFieldDefinition>(fd.BackEndId, fd));
            this.Schema = schema;
            // The back-end id of a type is its type name.
            this.BackEndId = typeName;
            this.Workflow = workflow;
            // Makes this type the workflow's parent, which ties the workflow instance to this
            // type.
            this.Workflow.Parent = this;
        }

        internal static IEnumerable<CacheFieldDefinition> LoadFieldDefinitionsFromSchema(CacheElementFactory cacheElementFactory, SchemaBase typeSchema, IEnumerable<CacheFieldDefinition> fieldDefinitions)
        {
            PreCondition.AssertNotNull(cacheElementFactory, "cacheElementFactory");
            PreCondition.AssertNotNull(typeSchema, "typeSchema");
            PreCondition.AssertNotNull(fieldDefinitions, "fieldDefinitions");

            IList<CacheFieldDefinition> fieldList = fieldDefinitions.ToList();
            // Keeps schema entries that are not custom and that no listed field already refers to.
            // For example, if the type schema holds Name and State and the list already has a
            // field for Name, only State gets a new field. The query is lazy, so each check also
            // sees fields added earlier in the same ForEach.
            IEnumerable<SchemaBase> currentSchemaFieldDefinitions = typeSchema.Schemata.Where(schema => !schema.IsCustomSchema && !fieldList.Contains(field => field.Schema == schema));
            currentSchemaFieldDefinitions.ForEach(schema => fieldList.Add(cacheElementFactory.CreateFieldDefinition(schema)));
            return fieldList;
        }

        public CacheFieldDefinition TryGetFieldByBackEndId(string backEndId)
        {
            // Returns the first field with that back-end id, or null when none matches.
            return FieldDefinitions.Where(field => field.BackEndId == backEndId).FirstOrDefault();
        }

        private CacheFieldDefinition GetField(string name)
        {
            return FieldDefinitions.Where(field => field.Name == name).FirstOrDefault();
        }
    }
}
