/*
 * Data context that plugs the bulk driver's services into the generic base. One DataLoader and one
 * DataSaver are created in the constructor and reused. Each read of DataSaveManagerFactory builds
 * a new factory. CreateDataConnection returns a DataConnection, which checks that monikers are
 * absolute URIs.
 */
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Config.Driver;
using ScrumTable.DL.Data.Generic.Services;
using ScrumTable.DL.Data.TFS.Bulk.Config.Driver;
using ScrumTable.DL.Data.TFS.Bulk.Services;

namespace ScrumTable.DL.Data.TFS.Bulk
{
    public class DataContext : GenericDataContextBase
    {
        #region Constants

        internal const string SchemaStateMappingName = "StateMapping";

        #endregion

        #region Fields and Properties

        private readonly IDataSaver _dataSaver;
        private readonly IDataLoader _dataLoader;

        internal DriverConfig ConfigurationInternal
        {
            // The cast expects the base Configuration to be a DriverConfig. Any other type throws
            // InvalidCastException.
            get { return (DriverConfig) Configuration; }
        }

        protected override IDataLoader DataLoader
        {
            get { return _dataLoader; }
        }

        protected override IDataSaver DataSaver
        {
            get { return _dataSaver; }
        }

        protected override IDataSaveManagerFactory DataSaveManagerFactory
        {
            // A new factory instance is returned on every read, not cached.
            get { return new DataSaveManagerFactory(); }
        }

        #endregion

        #region Construction and Destruction

        public DataContext(IDataContextInfo driverInfo)
            : base(driverInfo)
        {
            _dataSaver = new DataSaver();
            _dataLoader = new DataLoader();
        }
        
        #endregion

        #region Generic

        protected override DataConnectionBase CreateDataConnection()
        {
            return new DataConnection(this);
        }

        #endregion
    }
}
