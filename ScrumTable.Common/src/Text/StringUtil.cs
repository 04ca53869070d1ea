using System;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Text
{
    public static class StringUtil
    {
        /// <summary>
        /// The text between the first begin marker and the end marker after it; the text itself
        /// where the begin marker is missing.
        /// </summary>
        public static string CutOff(string toCut, string begin, string end)
        {
            PreCondition.AssertNotNull(toCut, "toCut");

            int start = toCut.IndexOf(begin, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return toCut;
            }
            start += begin.Length;
            int stop = toCut.IndexOf(end, start, StringComparison.Ordinal);
            return (stop < 0) ? toCut.Substring(start) : toCut.Substring(start, stop - start);
        }
    
        public static string Join(IEnumerable<string> values, string separator)
        {
            PreCondition.AssertNotNull(values, "values");
            return string.Join(separator, values.ToArray());
        }
    
        /// <summary>
        /// Reads the enum value of the given name (case aside); false where there is none.
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }

        /// <summary>
        /// Removes the given text from the end of the value, as often as it stands there.
        /// </summary>
        public static string TrimEnd(this string value, string toTrim)
        {
            PreCondition.AssertNotNull(value, "value");

            if (string.IsNullOrEmpty(toTrim))
            {
                return value;
            }
            while (value.EndsWith(toTrim, StringComparison.Ordinal))
            {
                value = value.Substring(0, value.Length - toTrim.Length);
            }
            return value;
        }
    }
}
