using System;
using System.Collections.Generic;

namespace ScrumTable.Common.Config.Xml
{
    /// <summary>
    /// A section of an XML config file: its named values and its sub-sections.
    /// </summary>
    public interface IXmlConfigSection
    {
        string SectionName { get; }

        IEnumerable<KeyValuePair<string, IXmlConfigProperty>> Properties { get; }

        IEnumerable<KeyValuePair<string, ICollection<IXmlConfigSection>>> Sections { get; }
    }

    /// <summary>
    /// A value of a config section; setting it writes the section's property.
    /// </summary>
    public interface IXmlConfigProperty
    {
        string PropertyName { get; }

        Type Type { get; }

        bool IsReadOnly { get; }

        object Value { get; set; }
    }

    /// <summary>
    /// Marks a config value that the user may not change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XmlConfigReadOnlyAttribute : Attribute
    {
    }
}
