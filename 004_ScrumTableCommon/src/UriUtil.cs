using System;

namespace ScrumTable.Common
{
    public static class UriUtil
    {
        /// <summary>
        /// The uri that stands for no link.
        /// </summary>
        public static readonly Uri Empty = new Uri(string.Empty, UriKind.Relative);

        /// <summary>
        /// The file path the uri stands for, whether it is absolute or relative.
        /// </summary>
        public static string ToLocalPath(this Uri thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.IsAbsoluteUri ? thisPtr.LocalPath : Uri.UnescapeDataString(thisPtr.OriginalString);
        }
    
        /// <summary>
        /// Tells whether the uri names a file: a file uri or a relative path.
        /// </summary>
        public static bool ContainsFilePath(this Uri thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return !thisPtr.IsAbsoluteUri || thisPtr.IsFile;
        }
    }
}
