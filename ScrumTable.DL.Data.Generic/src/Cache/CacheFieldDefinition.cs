using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A field of a work item type (or a report parameter): its name, kind, the values it takes
    /// and its default. BackEndId is the name the data source gives the field.
    /// </summary>
    public class CacheFieldDefinition : CacheElementBase
    {
        internal CacheFieldDefinition(string uniqueId, int id, string name, string backEndId, string displayName, SchemaBase schema, DataType dataType, IEnumerable allowedValues, object defaultValue, IEnumerable suggestedValues)
            : base(uniqueId, id, name ?? string.Empty, -1, id)
        {
            BackEndId = backEndId ?? Name;
            DisplayName = displayName ?? Name;
            Schema = schema;
            FieldTypeFormat = dataType;
            FieldType = dataType.ToClassType();
            AllowedValues = ToList(allowedValues);
            // A field that names no suggestions of its own offers the values it allows.
            SuggestedValues = ToList(suggestedValues ?? allowedValues);
            DefaultValue = defaultValue;
        }

        public string DisplayName { get; private set; }

        public SchemaBase Schema { get; private set; }

        public Type FieldType { get; private set; }

        public DataType FieldTypeFormat { get; private set; }

        public ICollection<object> AllowedValues { get; private set; }

        public bool HasAllowedValues
        {
            get { return AllowedValues.Count > 0; }
        }

        public ICollection<object> SuggestedValues { get; private set; }

        public object DefaultValue { get; private set; }

        /// <summary>
        /// True for a field that only the schema describes, which the back end does not hold.
        /// </summary>
        public bool IsSchemaInjected { get; internal set; }


        private static ICollection<object> ToList(IEnumerable values)
        {
            return (values == null) ? new List<object>() : values.Cast<object>().ToList();
        }
    }

    /// <summary>
    /// A field whose values are of the type T, e.g. a report parameter of named values.
    /// </summary>
    public class CacheFieldDefinition<T> : CacheFieldDefinition
    {
        internal CacheFieldDefinition(string uniqueId, string name, string displayName, DataType dataType, T defaultValue, IEnumerable<T> allowedValues, IEnumerable<T> suggestedValues)
            : base(uniqueId, -1, name, name, displayName, null, dataType, allowedValues, defaultValue, suggestedValues)
        {
        }
    }
}
