/*
 * Bulk data context that wires the generic context base to this driver's loader, saver and
 * save-manager factory, and creates DataConnection instances bound to itself.
 */
using System;

using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Services;
using ScrumTable.DL.Data.TFS.Bulk.Config.Driver;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.DL.Data.TFS.Bulk
{
    public class DataContext : GenericDataContextBase
    {
        internal const String SchemaStateMappingName = "StateMapping";
        private readonly IDataSaver _dataSaver;
        private readonly IDataLoader _dataLoader;

        /// <summary>
        /// Casts the base Configuration, so it throws InvalidCastException if the configuration is
        /// not a DriverConfig.
        /// </summary>
        internal DriverConfig ConfigurationInternal { get { return (DriverConfig)Configuration; } }

        #region IGenericDataContext Members

        protected override IDataLoader DataLoader { get { return _dataLoader; } }

        protected override IDataSaver DataSaver { get { return _dataSaver; } }

        protected override IDataSaveManagerFactory DataSaveManagerFactory
        {
            // Hands out a new factory on every read, unlike the loader and saver, which are
            // created once in the constructor and then shared.
            get { return new DataSaveManagerFactory(); }
        }


        #endregion

        #region Constructors


        public DataContext(IDataContextInfo driverInfo)
            : base(driverInfo)
        {
            _dataSaver = new Services.DataSaver();
            _dataLoader = new Services.DataLoader();
        }

        #endregion

        protected override DataConnectionBase CreateDataConnection()
        {
            return new DataConnection(this);
        }
    }
}
