namespace ScrumTable.DL.Data.Generic
{
    using System.Collections.Generic;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.DL.Data.Common;

    /// <summary>
    /// Stores information about a data sync error.
    /// </summary>
    public class DataSyncError : IDataSyncError
    {
        /// <summary>
        /// Gets the id chain of the element that couldn't be synced.
        /// </summary>
        public ValueChain<string> IdChain
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the error information.
        /// </summary>
        public IList<IDataSyncErrorInfo> ErrorInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSyncError"/> class.
        /// </summary>
        /// <param name="idChain">The id chain of the object that couldn't be synced.</param>
        /// <param name="errorInfo">The error information.</param>
        internal DataSyncError(ValueChain<string> idChain, IList<IDataSyncErrorInfo> errorInfo)
        {
            // Both arguments are required; an error with no details still needs a list, which may
            // be empty.
            PreCondition.AssertNotNull(idChain, "idChain");
            PreCondition.AssertNotNull(errorInfo, "errorInfo");

            this.IdChain = idChain;
            // The list is stored as given, not copied.
            this.ErrorInfo = errorInfo;
        }
    }
}
