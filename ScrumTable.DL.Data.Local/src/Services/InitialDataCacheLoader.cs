namespace ScrumTable.DL.Data.Local.Services{
    using System;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.Common.Monitoring;
    using ScrumTable.DL.Data.Local.Properties;
    using ScrumTable.Common.Logging;

    /// <summary>
    /// Loads the complete local data model into the cache.
    /// </summary>
    internal class InitialDataCacheLoader: DisposeBase{
        #region Constants and Fields

        /// <summary>
        /// The context for the loading.
        /// </summary>
        readonly DataContext _context;

        /// <summary>
        /// The monitor for loading events.
        /// </summary>
        readonly IDataImportMonitor _importMonitor;

        /// <summary>
        /// Stores the ids for loaing the projects.
        /// </summary>
        readonly ValueChain<string> _projectIdChain;

        /// <summary>
        /// The project load part.
        /// </summary>
        private const string ProjectLoadPart = "Project";

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Standard constructor for the initial local data loading.
        /// </summary>
        /// <param name="context">The context for which the loading should be done.</param>
        /// <param name="projectIdChain">Contains the projects, which should be loaded.</param>
        /// <param name="importMonitor">The monitor which will be used for the loading events.</param>
        internal InitialDataCacheLoader(DataContext context, ValueChain<string> projectIdChain,
                                        IDataImportMonitor importMonitor){
            // All three arguments are required, and the checks run before any field is assigned.
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(projectIdChain, "projectIdChain");
            PreCondition.AssertNotNull(context, "context");
            _context = context;
            _projectIdChain = projectIdChain;
            _importMonitor = importMonitor;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the complete projects.
        /// </summary>
        internal void LoadData(){
            Exception error = null;
            // Start and end of the "Project" sub progress are always paired, so the monitor sees
            // the part closed even when loading fails.
            _importMonitor.StartSubProgress(ProjectLoadPart);
            try{
                _context.DataProvider.LoadProjectData(_projectIdChain);
            }
            catch (Exception ex){
                // A loading failure is not rethrown. It is handed to the monitor as the result of
                // the part, so callers of LoadData only learn about it through the monitor.
                error = ex;
            }
            finally{
                // A null error tells the monitor that the part finished without fault.
                _importMonitor.EndSubProgress(ProjectLoadPart, error);
            }
        }

        #endregion
    }
}
