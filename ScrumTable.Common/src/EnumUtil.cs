using System;
using ScrumTable.Common.Text;

namespace ScrumTable.Common
{
    /// <summary>
    /// Contains helper methods for enumerations.
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// Parses the name of a value of T, ignoring case; returns the default value for an unknown name.
        /// </summary>
        public static T TryParse<T>(string name, T defaultValue) where T : struct
        {
            T result;
            return StringUtil.TryParseEnum(name, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Converts a value to the value of the other enumeration that bears the same name.
        /// </summary>
        public static TOut Convert<TIn, TOut>(this TIn value) where TIn : struct where TOut : struct
        {
            return (TOut)Enum.Parse(typeof(TOut), value.ToString(), true);
        }
    }
}
