/*
 * Exposes one cached field definition through the ScrumTable meta schema. The constructor
 * registers one getter per MetaSchema entry in NameSchemaMappings, and each getter returns the
 * matching property of the wrapped CacheFieldDefinition as an object. The schema argument those
 * getters receive is never used.
 */
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The class contains the meta data of a field definition.
    /// </summary>
    internal class MetaDataObject : DataObjectBase<MetaSchema, CacheFieldDefinition>
    {
        /// <summary>
        /// The wrapped definition is assigned once in the constructor, and Element and every getter
        /// read it.
        /// </summary>
        private readonly CacheFieldDefinition _data;


        /// <summary>
        ///     Gets the interior schema
        /// </summary>
        protected sealed override MetaSchema TypedSchema
        {
            // This returns the shared static MetaSchema, so all instances resolve the same schema
            // entries.
            get { return ScrumTableSchema.MetaSchema; }
        }

        protected override CacheFieldDefinition Element
        {
            get { return _data; }
        }

        internal MetaDataObject(DataAccessObjectBase parent, CacheFieldDefinition fieldDefinition)
            : base(parent)
        {
            // Rejecting null here means no getter can later dereference a null definition.
            PreCondition.AssertNotNull(fieldDefinition, "fieldDefinition");

            _data = fieldDefinition;

            // Map the property names to the schema.
            NameSchemaMappings.Add(TypedSchema.Name, GetName);
            // MappedName is the one entry whose value comes from a differently named property,
            // BackEndId rather than Name.
            NameSchemaMappings.Add(TypedSchema.MappedName, GetMappedName);
            NameSchemaMappings.Add(TypedSchema.DisplayName, GetDisplayName);
            NameSchemaMappings.Add(TypedSchema.AllowedValues, GetAllowedValues);
            NameSchemaMappings.Add(TypedSchema.DefaultValue, GetDefaultValue);
            NameSchemaMappings.Add(TypedSchema.FieldType, GetFieldType);
            NameSchemaMappings.Add(TypedSchema.FieldTypeFormat, GetFieldTypeFormat);
            NameSchemaMappings.Add(TypedSchema.SuggestedValues, GetSuggestedValues);
        }

        private object GetName(SchemaBase schema)
        {
            return _data.Name;
        }

        private object GetMappedName(SchemaBase schema)
        {
            return _data.BackEndId;
        }

        private object GetDisplayName(SchemaBase schema)
        {
            return _data.DisplayName;
        }

        private object GetAllowedValues(SchemaBase schema)
        {
            return _data.AllowedValues;
        }

        private object GetDefaultValue(SchemaBase schema)
        {
            return _data.DefaultValue;
        }

        private object GetFieldType(SchemaBase schema)
        {
            return _data.FieldType;
        }

        private object GetFieldTypeFormat(SchemaBase schema)
        {
            return _data.FieldTypeFormat;
        }

        private object GetSuggestedValues(SchemaBase schema)
        {
            return _data.SuggestedValues;
        }


    }
}
