/*
 * Gives the generic selector this driver's embedded default configuration text and the driver
 * info. It turns any configuration text into a DriverConfig by XML deserialization.
 */
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Generic.Config.Driver;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
    public class DriverConfigSelector : GenericDriverConfigSelectorBase<DriverConfig>
    {
        public DriverConfigSelector(IDataAssemblyInfo driverInfo) :
            base(Resources.DriverConfig, driverInfo)
        {
        }

        protected override DriverConfig CreateConfig(string configData)
        {
            return new XmlConfigSerializer<DriverConfig>().Deserialize(configData);
        }
    }
}
