using ScrumTable.Common.Config;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Excel.Properties;
using ScrumTable.DL.Data.Generic.Config.Driver;
using ScrumTable.DL.Data.Generic.Config.Schema;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.DL.Data.Excel.Config.Driver
{
    /// <summary>
    /// Helper for selecting the driver configuration.
    /// </summary>
    public class DriverConfigSelector : GenericDriverConfigSelectorBase<DriverConfig>
    {
        /// <summary>
        /// Creates a new class instance of DriverConfigSelector
        /// </summary>
        /// <param name="driverInfo">Driver information.</param>
        public DriverConfigSelector(IDataAssemblyInfo driverInfo) : base(Resources.DriverConfig, driverInfo) { }

        /// <summary>
        /// Creates a config object out of the provided config data.
        /// </summary>
        /// <param name="configData">The config data</param>
        /// <returns>Driver configuration instance.</returns>
        protected override DriverConfig CreateConfig(string configData)
        {
            // Deserializes the XML text handed over by the base selector into a DriverConfig.
            // Serializer exceptions are not caught here, so a malformed document fails the
            // selection.
            return new XmlConfigSerializer<DriverConfig>().Deserialize(configData);
        }
    }
}
