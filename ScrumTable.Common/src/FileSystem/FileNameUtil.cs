using System.IO;
using System.Linq;

namespace ScrumTable.Common.FileSystem
{
    public static class FileNameUtil
    {
        /// <summary>
        /// The text with the characters a file name may not hold replaced by '_', cut to the
        /// given length.
        /// </summary>
        public static string ToValidFileName(this string thisPtr, int maxLength)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");

            char[] invalid = Path.GetInvalidFileNameChars();
            string valid = new string(thisPtr.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            return (valid.Length > maxLength) ? valid.Substring(0, maxLength) : valid;
        }
    }
}
