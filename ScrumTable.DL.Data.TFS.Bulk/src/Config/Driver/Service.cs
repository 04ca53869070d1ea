/*
 * XML-serializable configuration entry for a driver service, stored as a "Service" element with
 * Enabled and Name attributes.
 */
using System.Xml.Serialization;
using ScrumTable.Common;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
	[XmlType("Service")]
	public class Service : XmlConfigSectionBase
	{
		[XmlAttribute]
		public bool Enabled { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}
}
