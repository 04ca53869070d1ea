/*
 * Tells the data layer that this driver needs strong authentication and a URL link with no data
 * extension. It also creates the driver's schema selector, its driver config selector and its data
 * context from the driver info it is given.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;
using ScrumTable.DL.Data.TFS.Bulk.Config.Driver;
using ScrumTable.DL.Data.TFS.Bulk.Config.Schema;

namespace ScrumTable.DL.Data.TFS.Bulk
{
	public class DataAssemblyDriverActivator : IDataAssemblyDriverActivator
	{
	    public bool RequiresStrongAuthentication
	    {
            get { return true; }
	    }

		public DataSourceLinkFormat RequiredLinkFormat
		{
			get { return DataSourceLinkFormat.Url; }
		}

		public string RequiredDataExtension
		{
			get { return string.Empty; }
		}

		public IDataSchemaSelector CreateSchemaSelector(IDataAssemblyInfo driverInfo)
		{
			return new DataSchemaSelector(driverInfo);
		}

		public IDriverConfigSelector CreateDriverConfigSelector(IDataAssemblyInfo driverInfo)
		{
			return new DriverConfigSelector(driverInfo);
		}

		/// <summary>
		/// Each call builds a new context from the given info; nothing is cached here.
		/// </summary>
		public IDataContext CreateContext(IDataContextInfo driverInfo)
		{
			return new DataContext(driverInfo);
		}
	}
}
