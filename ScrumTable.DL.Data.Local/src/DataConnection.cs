namespace ScrumTable.DL.Data.Local{
    using System.Collections.Generic;
    using ScrumTable.DL.Data.Generic;
    using ScrumTable.DL.Data.Local.Properties;
    using System;
    using System.IO;

    /// <summary>
    /// Provides data connection pool for the local driver/connections.
    /// </summary>
    public class DataConnection: DataConnectionBase{
        
        #region Constants and Fields

        /// <summary>
        /// Path monikers for this datadrivers.
        /// </summary>
        static readonly IDictionary<string, string> PathMappings = new Dictionary<string, string>
                                                                       {
                                                                           {"localhost", "LocalData.xml"}
                                                                       };

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default constructor, should not be used outside the local data provider/driver code.
        /// </summary>
        /// <param name="context">The data context, which will be used.</param>
        internal DataConnection(DataContext context) : base(context){
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validate/maps moniker path.
        /// </summary>
        /// <param name="moniker">The moniker, which should be path mapped.</param>
        /// <returns>The mapped/validated moniker.</returns>
        protected override string ValidateMoniker(string moniker){
            // A known moniker such as "localhost" is first replaced by its file name, and any
            // other moniker is used as a path unchanged. The mapped path must name an existing
            // file, otherwise an InvalidOperationException is thrown whose message carries both
            // the given moniker and the resolved path.
            string fmoniker = DataContext.DriverInformation.MapDataFilePath(TryMapMoniker(moniker));
            return File.Exists(fmoniker) ? fmoniker : 
                    throw new InvalidOperationException(
                        string.Format(Resources.ExcInvalidMoniker, moniker, fmoniker));
        }

        /// <summary>
        /// The lookup is case sensitive, so an unknown moniker, or one differing only in case, is
        /// returned as it is.
        /// </summary>
        private string TryMapMoniker(string moniker){
            return PathMappings.ContainsKey(moniker) ? PathMappings[moniker] : moniker;
        }

        #endregion
    }
}
