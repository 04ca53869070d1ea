/*
 * Holds a report's name and its chosen parameter values as name/value pairs, which XmlSerializer
 * writes as a Name attribute and a Parameters list of Parameter elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ScrumTable.Common.Collections;

namespace ScrumTable.Config.ElementManagement
{
    /// <summary>
    /// A report with the parameter values last chosen for it.
    /// </summary>
    public class ReportConfig
    {
        /// <summary>
        /// Starts Parameter as an empty list, so a report with no parameters has an empty list
        /// rather than null.
        /// </summary>
        public ReportConfig()
        {
            Parameter = new List<SerializablePair<string, string>>();
        }

        public ReportConfig(string name)
            : this()
        {
            Name = name;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlArray("Parameters"), XmlArrayItem(ElementName = "Parameter")]
        public List<SerializablePair<string, string>> Parameter { get; set; }
    }
}
