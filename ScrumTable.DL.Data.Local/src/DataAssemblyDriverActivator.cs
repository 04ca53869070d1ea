using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;
using ScrumTable.DL.Data.Local.Config.Driver;
using ScrumTable.DL.Data.Local.Config.Schema;

namespace ScrumTable.DL.Data.Local {
    /// <summary>
    /// A required implementation of the <see cref="IDataAssemblyDriverActivator"/> provider.
    /// The driver assembly in this case is the activator of the driver.
    /// This class must be named <c>DataAssemblyDriverActivator</c>.
    /// </summary>
    public class DataAssemblyDriverActivator: IDataAssemblyDriverActivator {

		public bool RequiresStrongAuthentication {
			get {
				return false;
			}
		}

		/// <summary>
		/// The data source is a file link, and together with RequiredDataExtension the file must
		/// end in .xml. No strong authentication is requested.
		/// </summary>
		public DataSourceLinkFormat RequiredLinkFormat {
			get {
				return DataSourceLinkFormat.FilePath;
			}
		}

        public string RequiredDataExtension {
            get {
                return ".xml";
            }
        }

		public IDataSchemaSelector CreateSchemaSelector(IDataAssemblyInfo driverInfo) {
			return new DataSchemaSelector(driverInfo);
		}

		public IDriverConfigSelector CreateDriverConfigSelector(IDataAssemblyInfo driverInfo) {
			return new DriverConfigSelector(driverInfo);
		}
	
		/// <summary>
		/// Each call creates a separate DataContext with its own loader, saver and save manager
		/// factory.
		/// </summary>
		public IDataContext CreateContext(IDataContextInfo driverInfo) {
			return new DataContext(driverInfo);
		}
	}
}
