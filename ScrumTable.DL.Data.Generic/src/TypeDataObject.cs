/*
 * Read-only data object over a CacheWorkItemType, exposing its name, its state list and whether
 * its workflow is strict. Every mapping has a null setter, so the indexer supports reads only.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    internal class TypeDataObject : DataObjectBase<TypeSchema, CacheWorkItemType>
    {
        #region fields
        private readonly CacheWorkItemType _data;
        #endregion fields

        #region properties
        #region protected
        protected sealed override TypeSchema TypedSchema
        {
            get { return (ScrumTableSchema.TypeSchema); }
        }

        protected override CacheWorkItemType Element
        {
            get { return (_data); }
        }
        #endregion protected
        #endregion properties

        #region con-/destructors
        /// <summary>
        /// The cached type must be non-null because every getter dereferences it.
        /// </summary>
        internal TypeDataObject(DataAccessObjectBase parent, CacheWorkItemType workItemType)
            : base(parent)
        {
            PreCondition.AssertNotNull(workItemType, "workItemType");

            _data = workItemType;
            
            NameSchemaMappings.Add(TypedSchema.Name, GetName, null);
            NameSchemaMappings.Add(TypedSchema.States, GetStates, null);
            NameSchemaMappings.Add(TypedSchema.HasStrictWorkflow, GetHasStrictWorkflow, null);
        }
        #endregion con-/destructors

        #region methods
        private object GetName(SchemaBase schema)
        {
            return _data.Name;
        }
        /// <summary>
        /// Returns the allowed values of the type's state field, that is, the set of possible
        /// states rather than a current state.
        /// </summary>
        private object GetStates(SchemaBase schema)
        {
            return _data.StateField.AllowedValues;
        }
        /// <summary>
        /// The flag comes from the type's workflow object, not from a field definition.
        /// </summary>
        private object GetHasStrictWorkflow(SchemaBase schema)
        {
            return _data.Workflow.IsStrict;
        }
        #endregion methods
    }
}
