using System.Xml.Serialization;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common.Config.Driver;

namespace ScrumTable.DL.Data.Excel.Config.Driver
{
    /// <summary>
    /// The settings of the Excel driver.
    /// </summary>
    [XmlRoot(ElementName = "DriverConfig")]
    public class DriverConfig : XmlConfigSectionBase, IDriverConfig
    {
        /// <summary>
        /// Whether the changes are written to the workbook.
        /// </summary>
        [XmlAttribute]
        public bool SaveEnabled { get; set; }
    }
}
