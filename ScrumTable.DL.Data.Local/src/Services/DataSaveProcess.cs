/*
 * Saves pending cached changes by serializing the data context, then updates the change set by
 * outcome. SyncChanges serializes only when at least one element changed; on success, or when
 * nothing changed, it clears dirty flags and marks entries Undefined, otherwise it logs the
 * exception and attaches it to the entries.
 */
namespace ScrumTable.DL.Data.Local.Services{
    using System;
    using ScrumTable.Common;
    using ScrumTable.Common.Config;
    using ScrumTable.DL.Data.Generic;
    using ScrumTable.DL.Data.Generic.Cache;
    using ScrumTable.DL.Data.Local.Properties;
    using ScrumTable.Common.Logging;

    /// <summary> The sync process. </summary>
    internal class DataSaveProcess{

        #region Constants and Fields

        /// <summary>
        /// The list of saving entries.
        /// </summary>
        readonly CacheDataChanges _changes;

        /// <summary>
        /// Itentically save instance.
        /// </summary>
        readonly GenericDataContextBase _dataContext;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Both arguments are checked before assignment, so a null fails here rather than during a
        /// later sync.
        /// </summary>
        internal DataSaveProcess(GenericDataContextBase dataContext, CacheDataChanges changes){
            PreCondition.AssertNotNull(dataContext, "dataContext");
            PreCondition.AssertNotNull(changes, "changes");
            _dataContext = dataContext;
            _changes = changes;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Processes the synchronization.
        /// </summary>
        internal void SyncChanges(){
            Exception svException = null;
            if (_changes.ChangedElementCount > 0){
                try{
                    // Exceptions are caught rather than rethrown, so SyncChanges does not throw
                    // from serialization.
                    _dataContext.Serialize();
                }
                catch (Exception ex){
                    svException = ex;
                    Logger<DataSaveProcess>.Error(Resources.ExcDataSvProcFailed, ex);
                }
            }
            // Also reached with a null exception when nothing changed, so an empty change set is
            // still cleared and marked Undefined.
            if (svException == null)
            {
                _changes.RemoveDirtyFlags();
                _changes.MarkChangesAs(CacheSavePairState.Undefined);
            }
            else{
                // Dirty flags are kept on failure, since RemoveDirtyFlags runs only in the success
                // branch.
                _changes.MarkChangesAsError(svException);
            }
        }

        #endregion
    }
}
