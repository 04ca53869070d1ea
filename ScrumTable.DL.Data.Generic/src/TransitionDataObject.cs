/*
 * Wraps a CacheTransition as a generic data object by registering Name, From and To getters in
 * NameSchemaMappings. Each getter reads the wrapped element at call time, so values always reflect
 * the current cache state.
 */
namespace ScrumTable.DL.Data.Generic
{
    using Cache;
    using Common;
    using ScrumTable.Common;
    using Schema;
    using Schema.ScrumTableV1;

    internal class TransitionDataObject : DataObjectBase<TransitionSchema, CacheTransition>
    {
        private readonly CacheTransition _data;

        protected sealed override TransitionSchema TypedSchema
        {
            get
            {
                // Sealed because the constructor reads TypedSchema, and a subclass override would
                // then run before that subclass's own constructor.
                return ScrumTableSchema.TransitionSchema;
            }
        }

        protected override CacheTransition Element
        {
            get
            {
                return _data;
            }
        }

        internal TransitionDataObject(DataAccessObjectBase parent, CacheTransition transition)
            : base(parent)
        {
            PreCondition.AssertNotNull(transition, "transition");
            this._data = transition;
            // Each schema member maps to a getter, and callers go through these mappings to read
            // values by schema.
            this.NameSchemaMappings.Add(TypedSchema.Name, GetName);
            this.NameSchemaMappings.Add(TypedSchema.From, GetFrom);
            this.NameSchemaMappings.Add(TypedSchema.To, GetTo);
        }

        /// <summary>
        /// The schema argument is not used. All three getters share this signature only to fit
        /// NameSchemaMappings.
        /// </summary>
        private object GetName(SchemaBase schema)
        {
            return this.Element.Name;
        }

        private object GetFrom(SchemaBase schema)
        {
            return this.Element.From;
        }

        private object GetTo(SchemaBase schema)
        {
            return this.Element.To;
        }
    }
}
