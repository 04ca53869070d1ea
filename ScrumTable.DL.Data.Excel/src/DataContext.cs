/*
 * Adapts the generic data context to Excel workbooks. It supplies one loader and one saver per
 * context, a save manager factory chosen from the driver configuration, and connections bound to
 * this context.
 */
namespace ScrumTable.DL.Data.Excel {
    using ScrumTable.DL.Data.Common;
    using ScrumTable.DL.Data.Excel.Config.Driver;
    using ScrumTable.DL.Data.Excel.Services;
    using ScrumTable.DL.Data.Generic;
    using ScrumTable.DL.Data.Generic.Services;

    /// <summary>
    /// The data context of an Excel workbook: the projects, iterations, work items, members and
    /// attachments its sheets hold.
    /// </summary>
    public class DataContext : GenericDataContextBase {
        private readonly IDataSaveManagerFactory _dataSaveManagerFactory;
        private readonly IDataSaver _dataSaver = new DataSaver();
        private readonly IDataLoader _dataLoader = new DataLoader();

        public DataContext(IDataContextInfo driverInfo)
            : base(driverInfo) {
            // SaveEnabled is read once, after the base constructor has run, so later changes to
            // the configuration do not swap the factory; when it is false, the null factory is
            // used instead.
            _dataSaveManagerFactory = this.ConfigurationInternal.SaveEnabled
                ? (IDataSaveManagerFactory)new DataSaveManagerFactory()
                : new NullDataSaveManagerFactory();
        }

        internal DriverConfig ConfigurationInternal {
            // The direct cast throws InvalidCastException if the configuration is not a
            // DriverConfig.
            get { return (DriverConfig)this.Configuration; }
        }

        protected override IDataLoader DataLoader {
            get { return _dataLoader; }
        }

        protected override IDataSaver DataSaver {
            get { return _dataSaver; }
        }

        protected override IDataSaveManagerFactory DataSaveManagerFactory {
            get { return _dataSaveManagerFactory; }
        }

        protected override DataConnectionBase CreateDataConnection() {
            // Each call creates a new connection that holds this context.
            return new DataConnection(this);
        }
    }
}
