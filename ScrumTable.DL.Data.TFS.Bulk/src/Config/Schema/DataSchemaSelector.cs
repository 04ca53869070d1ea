/*
 * Gives the generic schema selector this driver's schema from the assembly's resources, together
 * with the driver's assembly information.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Config.Schema;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Schema
{
    public class DataSchemaSelector : GenericDataSchemaSelector
    {
        public DataSchemaSelector(IDataAssemblyInfo driverInfo) : base(Resources.Schema, driverInfo) { }
    }
}
