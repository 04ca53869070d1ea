/*
 * Builds the config view of a section by reflection over the subclass's public instance
 * properties. Each property marked XmlAttribute becomes a named value, read and written through
 * reflection, and each other non-string, non-indexed enumerable property not marked XmlIgnore
 * becomes a list of sub-sections. The scan runs once, on the first read of Properties or Sections,
 * and recurses into sub-sections derived from this base. Items added to those lists later do not
 * show up, because each list is copied during the scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ScrumTable.Common.Config.Xml
{
    /// <summary>
    /// A config section whose values are its XML attribute properties and whose sub-sections are
    /// its lists of sections.
    /// </summary>
    public abstract class XmlConfigSectionBase : IXmlConfigSection
    {
        private Dictionary<string, IXmlConfigProperty> _properties;
        private Dictionary<string, ICollection<IXmlConfigSection>> _sections;

        [XmlIgnore]
        public virtual string SectionName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// XmlIgnore keeps this public enumerable out of the sub-section scan in EnsureDataLoaded
        /// and out of XML serialization; the same holds for Sections.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<KeyValuePair<string, IXmlConfigProperty>> Properties
        {
            get { EnsureDataLoaded(); return _properties; }
        }

        [XmlIgnore]
        public IEnumerable<KeyValuePair<string, ICollection<IXmlConfigSection>>> Sections
        {
            get { EnsureDataLoaded(); return _sections; }
        }

        /// <summary>
        /// Reads the values and sub-sections of this section and of its sub-sections.
        /// </summary>
        public void EnsureDataLoaded()
        {
            // _properties doubles as the loaded flag; _sections is filled in the same pass, so
            // checking one is enough.
            if (_properties != null)
            {
                return;
            }

            _properties = new Dictionary<string, IXmlConfigProperty>();
            _sections = new Dictionary<string, ICollection<IXmlConfigSection>>();

            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.IsDefined(typeof(XmlAttributeAttribute), true))
                {
                    // This branch is tested first, so a property marked XmlAttribute counts as a
                    // value even if its type is enumerable.
                    _properties[property.Name] = new XmlConfigProperty(this, property);
                }
                else if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string)
                    && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    IEnumerable items = property.GetValue(this, null) as IEnumerable;
                    // A null list gives an empty entry, and items that are not IXmlConfigSection
                    // are dropped, e.g. a list of strings gives an empty section list.
                    List<IXmlConfigSection> sections = (items == null) ? new List<IXmlConfigSection>() : items.OfType<IXmlConfigSection>().ToList();
                    // Loads nested sections at once, so the first access to the top section reads
                    // the whole tree.
                    sections.OfType<XmlConfigSectionBase>().ToList().ForEach(section => section.EnsureDataLoaded());
                    _sections[property.Name] = sections;
                }
            }
        }

        private class XmlConfigProperty : IXmlConfigProperty
        {
            private readonly object _owner;
            private readonly PropertyInfo _property;

            internal XmlConfigProperty(object owner, PropertyInfo property)
            {
                _owner = owner;
                _property = property;
            }

            public string PropertyName { get { return _property.Name; } }

            public Type Type { get { return _property.PropertyType; } }

            public bool IsReadOnly
            {
                // A property without a setter, or one marked XmlConfigReadOnly, counts as
                // read-only; the Value setter below writes either way.
                get { return !_property.CanWrite || _property.IsDefined(typeof(XmlConfigReadOnlyAttribute), true); }
            }

            public object Value
            {
                get { return _property.GetValue(_owner, null); }
                set { _property.SetValue(_owner, value, null); }
            }
        }
    }
}
