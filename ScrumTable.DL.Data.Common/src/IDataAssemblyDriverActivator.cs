/*
 * The driver entry point created by DataAssemblyAttribute. It reports authentication and link
 * requirements, and builds selectors and contexts from driver info.
 */
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;

namespace ScrumTable.DL.Data.Common
{
	public interface IDataAssemblyDriverActivator
	{
		#region API

		bool RequiresStrongAuthentication { get; }

		DataSourceLinkFormat RequiredLinkFormat { get; }

		string RequiredDataExtension { get; }

		IDataSchemaSelector CreateSchemaSelector(IDataAssemblyInfo driverInfo);

		IDriverConfigSelector CreateDriverConfigSelector(IDataAssemblyInfo driverInfo);

		IDataContext CreateContext(IDataContextInfo driverInfo);

		#endregion
	}
}
