using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;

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
    
        /// <summary>
        /// The given query arguments followed by the given name=value pairs, escaped, joined by '&amp;'.
        /// </summary>
        public static string CreateQueryString(string arguments, IEnumerable<Pair<string, string>> items)
        {
            PreCondition.AssertNotNull(items, "items");

            IEnumerable<string> parts = items.Select(item => Uri.EscapeDataString(item.Left) + "=" + Uri.EscapeDataString(item.Right ?? string.Empty));
            if (!string.IsNullOrEmpty(arguments))
            {
                parts = new[] { arguments }.Concat(parts);
            }
            return string.Join("&", parts.ToArray());
        }
    }
}
