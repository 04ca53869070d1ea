using System;

namespace ScrumTable.Common
{
    public static class UriUtil
    {
        /// <summary>
        /// The file path the uri stands for, whether it is absolute or relative.
        /// </summary>
        public static string ToLocalPath(this Uri thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.IsAbsoluteUri ? thisPtr.LocalPath : Uri.UnescapeDataString(thisPtr.OriginalString);
        }
    }
}
