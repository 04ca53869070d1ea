using System.Xml.Serialization;
using ScrumTable.Common.Config;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common.Config.Driver;

namespace ScrumTable.DL.Data.Local.Config.Driver{
    
    /// <summary>
    /// Provides information about the local data context
    /// </summary>
    [XmlRoot(ElementName = "DriverConfig")]
    public class DriverConfig: XmlConfigSectionBase, IDriverConfig, IXmlConfigSection{
        #region Constants and Fields

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public DriverConfig(){
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether save enabled.
        /// </summary>
        [XmlAttribute]
        public bool SaveEnabled { get; set; }

        /// <summary>
        /// Gets or sets the base data provider.
        /// </summary>
        [XmlAttribute, XmlConfigReadOnly]
        public string BaseDataProvider { get; set; }

        #endregion
    }
}
