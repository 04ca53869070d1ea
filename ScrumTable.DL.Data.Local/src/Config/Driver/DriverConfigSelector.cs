/*
 * Gives the base selector the DriverConfig resource and the driver info, and turns configuration
 * text into a DriverConfig by XML deserialization whenever the base class asks for one.
 */
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Config.Driver;
using ScrumTable.DL.Data.Local.Properties;

namespace ScrumTable.DL.Data.Local.Config.Driver {
	public class DriverConfigSelector: GenericDriverConfigSelectorBase<DriverConfig> {

		public DriverConfigSelector(IDataAssemblyInfo driverInfo) : base(Resources.DriverConfig,driverInfo) {
			// EMPTY 
		}

	    protected override DriverConfig CreateConfig(string configData) {
			return new XmlConfigSerializer<DriverConfig>().Deserialize(configData);
	    }
	}
}
