/*
 * Copies one refused field out of a cache save error into a read-only object for callers of the
 * data layer. The field names, both values and the exception are taken over as they are, while the
 * reason is carried from the cache enum to the public one by its name.
 */
using System;
using ScrumTable.Common;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// A field the back end refused, as the data layer reports it.
    /// </summary>
    public class DataSyncErrorInfo : IDataSyncErrorInfo
    {
        internal DataSyncErrorInfo(CacheSaveError error)
        {
            PreCondition.AssertNotNull(error, "error");

            FieldMappedName = error.FieldMappedName;
            FieldDisplayName = error.FieldDisplayName;
            DataSyncErrorReason reason;
            // The two reason enums are matched through the text of the cache reason rather than by
            // number; when that text does not parse as a DataSyncErrorReason, the reason becomes
            // Unknown.
            FieldErrorReason = Enum.TryParse(error.Reason.ToString(), out reason) ? reason : DataSyncErrorReason.Unknown;
            OriginalValue = error.OriginalValue;
            Value = error.Value;
            Error = error.Error;
        }

        public string FieldMappedName { get; private set; }

        public string FieldDisplayName { get; private set; }

        public DataSyncErrorReason FieldErrorReason { get; private set; }

        public object OriginalValue { get; private set; }

        public object Value { get; private set; }

        public Exception Error { get; private set; }
    }
}
