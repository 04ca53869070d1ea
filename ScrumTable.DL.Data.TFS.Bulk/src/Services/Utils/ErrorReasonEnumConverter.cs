/*
 * Maps a TFS FieldStatus to a cache save error reason by matching enum names after the "Invalid"
 * prefix.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.Utils {
    internal static class ErrorReasonEnumConverter {

        internal static CacheSaveErrorReason Convert(FieldStatus status) {
            string statusName = Enum.GetName(typeof(FieldStatus), status);
            if(statusName.StartsWith("Invalid")) {
                // For example, InvalidFormat passes "Format" to TryParse, with NoError as the
                // second argument.
                return EnumUtil.TryParse(statusName.Substring("Invalid".Length), CacheSaveErrorReason.NoError);
            }
            return CacheSaveErrorReason.NoError;
        }
    }
}
