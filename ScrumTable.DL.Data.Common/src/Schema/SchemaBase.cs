using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Schema.Serialization;

namespace ScrumTable.DL.Data.Schema
{
    /// <summary>
    /// A schema of the data: an element (a user story, a task, ...) or one of its fields. The
    /// program names a schema by SchemaName; the data source by SchemaMappedName. The program's
    /// own schemata and their types are defined in code; a schemata file maps their names and may
    /// add fields of its own (custom schemata).
    /// </summary>
    public class SchemaBase
    {
        private readonly List<SchemaBase> _schemata = new List<SchemaBase>();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private string _mappedName;
        private string _displayName;

        protected SchemaBase(SchemaBase parent, string name, Type type)
        {
            PreCondition.AssertNotNullOrEmpty(name, "name");
            PreCondition.AssertNotNull(type, "type");

            Parent = parent;
            SchemaName = name;
            SchemaType = type;
            SchemaAllowedValues = new object[0];
            SchemaDefaultAllowedValues = new object[0];
        }

        public SchemaBase Parent { get; private set; }

        public string SchemaName { get; private set; }

        public string SchemaMappedName
        {
            get { return _mappedName ?? SchemaName; }
        }

        public string SchemaDisplayName
        {
            get { return _displayName ?? SchemaName; }
        }

        /// <summary>
        /// The names of the schema and its parents, e.g. "Task.RemainingWork".
        /// </summary>
        public string SchemaFullName
        {
            get { return (Parent == null || Parent.Parent == null) ? SchemaName : Parent.SchemaFullName + "." + SchemaName; }
        }

        public Type SchemaType { get; private set; }

        /// <summary>
        /// The longest text the field takes; zero or less for no limit.
        /// </summary>
        public int SchemaMaxLength { get; private set; }

        public bool IsSchemaElementReadOnly { get; private set; }

        /// <summary>
        /// A schema the schemata file added, which the program does not know of itself.
        /// </summary>
        public bool IsCustomSchema { get; private set; }

        /// <summary>
        /// A field whose value is the id chain of another element.
        /// </summary>
        public bool IsSchemaReference
        {
            get { return SchemaType == typeof(ValueChain<string>); }
        }

        public object SchemaDefaultValue { get; private set; }

        /// <summary>
        /// The only values the field takes; empty for any value.
        /// </summary>
        public ICollection<object> SchemaAllowedValues { get; private set; }

        /// <summary>
        /// The values offered where the data source names none.
        /// </summary>
        public ICollection<object> SchemaDefaultAllowedValues { get; private set; }

        public IDictionary<string, string> SchemaProperties
        {
            get { return _properties; }
        }

        public IEnumerable<SchemaBase> Schemata
        {
            get { return _schemata; }
        }

        public IEnumerable<SchemaBase> SchemaReferences
        {
            get { return _schemata.Where(schema => schema.IsSchemaReference); }
        }

        public SchemaBase this[string name]
        {
            get { return this[name, false]; }
        }

        /// <summary>
        /// The child schema of the given name, or of the given mapped name.
        /// </summary>
        public SchemaBase this[string name, bool byMappedName]
        {
            get
            {
                SchemaBase found = TryGetSchema(name, byMappedName);
                if (found == null)
                {
                    throw new ArgumentException(string.Format("Schema '{0}' holds no schema '{1}'.", SchemaFullName, name), "name");
                }
                return found;
            }
        }

        public bool ContainsSchema(string name, bool byMappedName = false)
        {
            return TryGetSchema(name, byMappedName) != null;
        }

        /// <summary>
        /// The schema property of the given name converted to T, or the default value.
        /// </summary>
        public T TryGetProperty<T>(string name, T defaultValue)
        {
            string value;
            if (!_properties.TryGetValue(name, out value))
            {
                return defaultValue;
            }
            return (T)ObjectUtil.ConvertFromString(value, typeof(T));
        }

        public override string ToString()
        {
            return SchemaFullName;
        }

        public static implicit operator string(SchemaBase schema)
        {
            return (schema == null) ? null : schema.SchemaName;
        }

        protected T Add<T>(T schema) where T : SchemaBase
        {
            _schemata.Add(schema);
            return schema;
        }

        protected SchemaBase AddField(string name, Type type)
        {
            return Add(new SchemaBase(this, name, type));
        }

        /// <summary>
        /// Takes the names and rules the schemata file gives this schema and its children.
        /// </summary>
        protected internal void Load(SchemaNode node)
        {
            if (node == null)
            {
                return;
            }

            _mappedName = string.IsNullOrEmpty(node.MappedName) ? _mappedName : node.MappedName;
            _displayName = string.IsNullOrEmpty(node.DisplayName) ? _displayName : node.DisplayName;
            SchemaMaxLength = node.MaxLength;
            IsSchemaElementReadOnly = node.ReadOnly;
            SchemaDefaultValue = ObjectUtil.ConvertFromString(node.DefaultValue, SchemaType);
            SchemaAllowedValues = ConvertValues(node.AllowedValues);
            SchemaDefaultAllowedValues = ConvertValues(node.DefaultAllowedValues);
            (node.Properties ?? new List<SchemaProperty>()).ForEach(property => _properties[property.Name] = property.Value);

            foreach (SchemaNode child in node.Schemata ?? new List<SchemaNode>())
            {
                SchemaBase schema = TryGetSchema(child.Name, false);
                if (schema == null)
                {
                    DataType dataType = string.IsNullOrEmpty(child.DataType) ? DataType.String : DataTypeConverter.ParseDataType(child.DataType);
                    schema = Add(new SchemaBase(this, child.Name, dataType.ToClassType()) { IsCustomSchema = true });
                }
                schema.Load(child);
            }
        }

        private ICollection<object> ConvertValues(IEnumerable<string> values)
        {
            return (values ?? new string[0]).Select(value => ObjectUtil.ConvertFromString(value, SchemaType)).ToList();
        }

        private SchemaBase TryGetSchema(string name, bool byMappedName)
        {
            return _schemata.FirstOrDefault(schema => (byMappedName ? schema.SchemaMappedName : schema.SchemaName) == name);
        }
    }
}
