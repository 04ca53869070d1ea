namespace ScrumTable.DL.Data.Excel {

    using System;
    using System.Diagnostics.CodeAnalysis;
    using DL.Data.Common;
    using DL.Data.Common.Config.Schema;
    using DL.Data.Common.Config.Driver;
    using DL.Data.Excel.Config.Driver;
    using DL.Data.Excel.Config.Schema;
    
    /// <summary>
    /// Enables managing the activation of a excel data driver.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP0100:AdvancedNamingRules", Justification = "Whole type is unsealed for compatibility reasons")]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP1407:ArrangeVisibilityInHierarchy", Justification = "Not all methods are supported in the interface")]
    public class DataAssemblyDriverActivator : IDataAssemblyDriverActivator {

        #region Methods
        /// <summary>
        /// Gets a value indicating whether strong authentication is required for the driver.
        /// </summary>
        /// <value>A value indicating whether strong authentication is required for the driver.</value>
        public Boolean RequiresStrongAuthentication { 
            get {
                // Always false, so this driver never asks for strong authentication.
                return false;
            }
        }

        /// <summary>
        /// Gets the required link format for the driver.
        /// </summary>
        /// <value>The required link format for the driver.</value>
        public DataSourceLinkFormat RequiredLinkFormat {
            get {
                // Links are file paths. DataConnection maps the moniker to a data file path.
                return DataSourceLinkFormat.FilePath;
            }
        }

        /// <summary>
        /// Gets the required extension for the data files to be used with the driver.
        /// </summary>
        /// <value>The required extension for the data files to be used with the driver.</value>
        public String RequiredDataExtension {
            get { 
                // Only Open XML workbooks are accepted. This matches the serializer DataProvider
                // uses and the embedded blank template.
                return ".xlsx"; 
            }
        }

        /// <summary>
        /// Creates the schema selector used to set the schema configuration.
        /// </summary>
        /// <param name="driverInfo">The driver information to get the driver path from.</param>
        /// <returns>The schema selector used to set the schema configuration.</returns>
        public IDataSchemaSelector CreateSchemaSelector(IDataAssemblyInfo driverInfo) {
            // A new selector is created on every call. Nothing is cached here.
            return new DataSchemaSelector(driverInfo);
        }

        /// <summary>
        /// Creates the driver configuration selector.
        /// </summary>
        /// <param name="driverInfo">The driver information to get the driver path from.</param>
        /// <returns>The driver configuration selector.</returns>
        public IDriverConfigSelector CreateDriverConfigSelector(IDataAssemblyInfo driverInfo) {
            // A new selector is created on every call.
            return new DriverConfigSelector(driverInfo);
        }

        /// <summary>
        /// Creates the context of the data access driver.
        /// </summary>
        /// <param name="driverInfo">The context to create the driver context from.</param>
        /// <returns>The context of the data access driver.</returns>
        public IDataContext CreateContext(IDataContextInfo driverInfo) {
            // Each call creates an independent DataContext.
            return new DataContext(driverInfo);
        }
        #endregion
        
    }

}
