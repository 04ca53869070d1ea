/*
 * One named service entry under Services; both values are XML attributes, and a missing Enabled
 * attribute deserializes as false.
 */
using System;
using ScrumTable.Common.Config.Xml;
using System.Xml.Serialization;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
    [XmlType(TypeName = "Service")]
    public class Service : XmlConfigSectionBase
    {
        #region Properties

        [XmlAttribute]
        public bool Enabled { get; set; }
        [XmlAttribute]
        public String Name { get; set; }

        #endregion
    }
}
