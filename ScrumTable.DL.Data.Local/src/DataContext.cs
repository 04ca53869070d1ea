/*
 * Plugs the local driver into the generic data context by supplying a loader, a saver and a
 * save-manager factory, and by creating the connection for this context.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Services;
using ScrumTable.DL.Data.Local.Config.Driver;
using ScrumTable.DL.Data.Local.Services;

namespace ScrumTable.DL.Data.Local {
	
	/// <summary>
	/// Represents a local xml file based implementation of the driver data context.
	/// </summary>
	public class DataContext: GenericDataContextBase {
        
		/// <summary>
		/// Starts as the null factory and is replaced only when the configuration enables saving.
		/// </summary>
		private IDataSaveManagerFactory _dataSaveManagerFactory = new NullDataSaveManagerFactory();
		private readonly IDataSaver _dataSaver;
		private readonly IDataLoader _dataLoader;

		/// <summary>
		/// Set by the connection cache loader when connection data loads; null until then.
		/// </summary>
		internal DataProvider DataProvider {
			get;
			set;
		}

		internal DriverConfig ConfigurationInternal {
			get {
				// Casts the base Configuration, so it must be this driver's DriverConfig.
				return (DriverConfig)Configuration;
			}
		}

		protected override IDataLoader DataLoader {
			get {
				return _dataLoader;
			}
		}

		protected override IDataSaver DataSaver {
			get {
				return _dataSaver;
			}
		}

		protected override IDataSaveManagerFactory DataSaveManagerFactory {
			get {
				return _dataSaveManagerFactory;
			}
		}
	
		/// <summary>
		/// Creates new <see cref="DataContext"/> instance with specified <paramref name="driverInfo"/>.
		/// </summary>
        public DataContext(IDataContextInfo driverInfo) : base(driverInfo) {
			InitDataSaveManagerFactory();
			_dataSaver = new DataSaver();
			_dataLoader = new DataLoader();
		}

		protected override DataConnectionBase CreateDataConnection() {
			return new DataConnection(this);
		}
		
		private void InitDataSaveManagerFactory() {
			if(ConfigurationInternal.SaveEnabled) {
				_dataSaveManagerFactory = new DataSaveManagerFactory();
			}
		}

	}
}
