using ScrumTable.Common.Collections;
using ScrumTable.Common.Config;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.Excel.Properties;
using ScrumTable.DL.Data.Generic.Config.Schema;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.DL.Data.Excel.Config.Schema
{
    /// <summary>
    /// Data schema selector.
    /// </summary>
    public class DataSchemaSelector : GenericDataSchemaSelector
    {
        /// <summary>
        /// Creates a new instance of DatSchemaSelector.
        /// </summary>
        /// <param name="driverInfo">Driver information.</param>
        public DataSchemaSelector(IDataAssemblyInfo driverInfo) : base(Resources.Schema, driverInfo) { }
    }
}
