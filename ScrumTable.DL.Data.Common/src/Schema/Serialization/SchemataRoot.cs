using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ScrumTable.DL.Data.Schema.Serialization
{
    /// <summary>
    /// A schemata file: which element schemata (project, user story, ...) a data source holds, the
    /// fields of each, and the names the source gives them.
    /// </summary>
    [XmlRoot("Schemata")]
    public class SchemataRoot
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Driver { get; set; }

        [XmlElement("Schema")]
        public List<SchemaNode> Schemata { get; set; }

        public static SchemataRoot Deserialize(string schemataXml)
        {
            using (StringReader reader = new StringReader(schemataXml))
            {
                return (SchemataRoot)new XmlSerializer(typeof(SchemataRoot)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// One schema of a schemata file: an element or a field, with its child fields.
    /// </summary>
    public class SchemaNode
    {
        /// <summary>
        /// The name the program knows the schema by.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The name the data source gives the schema.
        /// </summary>
        [XmlAttribute]
        public string MappedName { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// A ScrumTable.Common.Data.DataType name.
        /// </summary>
        [XmlAttribute]
        public string DataType { get; set; }

        [XmlAttribute]
        public int MaxLength { get; set; }

        [XmlAttribute]
        public bool ReadOnly { get; set; }

        [XmlAttribute]
        public string DefaultValue { get; set; }

        [XmlElement("AllowedValue")]
        public List<string> AllowedValues { get; set; }

        [XmlElement("DefaultAllowedValue")]
        public List<string> DefaultAllowedValues { get; set; }

        [XmlElement("Property")]
        public List<SchemaProperty> Properties { get; set; }

        [XmlElement("Schema")]
        public List<SchemaNode> Schemata { get; set; }
    }

    public class SchemaProperty
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
