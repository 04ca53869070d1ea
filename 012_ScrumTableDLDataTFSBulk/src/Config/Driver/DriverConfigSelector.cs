/*
 * Supplies the bulk driver's configuration: the base class gets Resources.DriverConfig and the
 * driver info, and CreateConfig turns configuration XML text into a DriverConfig through
 * XmlConfigSerializer.
 */
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Config.Driver;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
    public class DriverConfigSelector : GenericDriverConfigSelectorBase<DriverConfig>
    {
        #region Constructors

        public DriverConfigSelector(IDataAssemblyInfo driverInfo)
            : base(Resources.DriverConfig, driverInfo)
        {
        }

        #endregion

        #region Methods

        protected override DriverConfig CreateConfig(string configData)
        {
            return new XmlConfigSerializer<DriverConfig>().Deserialize(configData);
        }

        #endregion
    }
}
