/*
 * Hands the Schema resource and the driver info to the generic schema selector, which carries all
 * further behaviour; nothing is added here.
 */
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Config;
using ScrumTable.DL.Data.Generic.Config.Schema;
using ScrumTable.DL.Data.Local.Properties;

namespace ScrumTable.DL.Data.Local.Config.Schema {
    public class DataSchemaSelector : GenericDataSchemaSelector {

		public DataSchemaSelector(IDataAssemblyInfo driverInfo) : base(Resources.Schema,driverInfo) {
			// EMPTY 
		}
	}
}
