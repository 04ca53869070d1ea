using System;
using System.Collections.Generic;

namespace ScrumTable.DL.Data.Common
{
    /// <summary>
    /// Ends an update of the data: the sync errors the back end gave for the changes.
    /// </summary>
    public class UpdateEndEventArgs : EventArgs
    {
        public UpdateEndEventArgs(IList<IDataSyncError> errors)
        {
            Errors = errors ?? new List<IDataSyncError>();
        }

        public IList<IDataSyncError> Errors { get; private set; }
    }
}
