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

        /// <summary>
        /// Appends the given path to the uri as its query, e.g. http://host/ReportServer and
        /// /Reports/Project give http://host/ReportServer?/Reports/Project.
        /// </summary>
        public static Uri CombineQueryAsPath(Uri thisPtr, string path)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.ReplaceQuery(path);
        }

        /// <summary>
        /// Replaces the query of the uri with the given one.
        /// </summary>
        public static Uri ReplaceQuery(this Uri thisPtr, string query)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return new Uri(thisPtr.GetLeftPart(UriPartial.Path) + "?" + (query ?? string.Empty).TrimStart('?'));
        }

        /// <summary>
        /// Gets the unescaped query of the uri without its leading question mark.
        /// </summary>
        public static string GetQueryWithoutDelimiter(this Uri thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return Uri.UnescapeDataString(thisPtr.Query.TrimStart('?'));
        }
    }
}
