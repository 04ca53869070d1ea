using System;
using System.Globalization;

namespace ScrumTable.Common
{
    public static class ObjectUtil
    {
        /// <summary>
        /// Converts the value to T: a T is taken as it is, anything else goes through
        /// Convert.ChangeType with the invariant culture.
        /// </summary>
        public static T ChangeType<T>(object value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        public static object ChangeType(object value, Type type)
        {
            PreCondition.AssertNotNull(type, "type");

            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.Parse(target, value.ToString(), true);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
