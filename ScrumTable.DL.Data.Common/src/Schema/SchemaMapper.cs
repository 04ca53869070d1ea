using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.Schema
{
    /// <summary>
    /// Binds the fields of a schema to the methods that read and write them on a data object.
    /// </summary>
    public class SchemaMapper
    {
        private readonly Dictionary<SchemaBase, Func<SchemaBase, object>> _getters = new Dictionary<SchemaBase, Func<SchemaBase, object>>();
        private readonly Dictionary<SchemaBase, Action<SchemaBase, object>> _setters = new Dictionary<SchemaBase, Action<SchemaBase, object>>();

        public void Add(SchemaBase schema, Func<SchemaBase, object> getter, Action<SchemaBase, object> setter = null)
        {
            PreCondition.AssertNotNull(schema, "schema");

            _getters[schema] = getter;
            _setters[schema] = setter;
        }

        public bool ContainsSchema(SchemaBase schema)
        {
            return schema != null && _getters.ContainsKey(schema);
        }

        public Func<SchemaBase, object> GetGetMethod(SchemaBase schema)
        {
            return ContainsSchema(schema) ? _getters[schema] : null;
        }

        public Action<SchemaBase, object> GetSetMethod(SchemaBase schema)
        {
            return ContainsSchema(schema) ? _setters[schema] : null;
        }

        /// <summary>
        /// Tells whether a property of the underlying data (named as the data source names the
        /// field, or as the program does) belongs to a bound field.
        /// </summary>
        public bool ContainsDataObjectProperty(string propertyName)
        {
            return GetSchema(propertyName) != null;
        }

        public SchemaBase GetSchema(string propertyName)
        {
            return _getters.Keys.FirstOrDefault(schema => schema.SchemaMappedName == propertyName)
                ?? _getters.Keys.FirstOrDefault(schema => schema.SchemaName == propertyName);
        }
    }
}
