using System;
using System.Globalization;
using System.Linq;
using ScrumTable.Common.Collections;

namespace ScrumTable.Common
{
    public static class ObjectUtil
    {
        /// <summary>
        /// Converts the value to T: a T is taken as it is, anything else goes through
        /// Convert.ChangeType with the invariant culture.
        /// </summary>
        public static T ChangeType<T>(this object value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        public static object ChangeType(this object value, Type type)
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
    
        public static string ConvertToString(this object data)
        {
            return ConvertToString(data, null, null);
        }

        /// <summary>
        /// The text a value is stored as; where the predicate holds for the value, the converter
        /// gives the text instead. Values are written with the invariant culture, dates
        /// round-trip, and id chains as their ids ("/") and chains (";").
        /// </summary>
        public static string ConvertToString(object data, Predicate<object> useConverter, Func<object, string> converter)
        {
            if (data == null)
            {
                return null;
            }
            if (useConverter != null && converter != null && useConverter(data))
            {
                return converter(data);
            }
            if (data is DateTime)
            {
                return ((DateTime)data).ToString("o", CultureInfo.InvariantCulture);
            }
            IFormattable formattable = data as IFormattable;
            return (formattable != null) ? formattable.ToString(null, CultureInfo.InvariantCulture) : data.ToString();
        }

        /// <summary>
        /// Reads a value of the given type back from the text ConvertToString gave.
        /// </summary>
        public static object ConvertFromString(string data, Type type)
        {
            PreCondition.AssertNotNull(type, "type");

            if (data == null)
            {
                return null;
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return data;
            }
            if (type == typeof(Uri))
            {
                return new Uri(data, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Type))
            {
                return Type.GetType(data, true);
            }
            if (type == typeof(ValueChain<string>))
            {
                ValueChain<string>[] chains = data.Split(';').Select(chain => new ValueChain<string>(chain.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))).ToArray();
                return (chains.Length > 1) ? new MultiValueChain<string>(chains) : chains[0];
            }
            if (data.Length == 0)
            {
                return null;
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(data, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return ChangeType(data, type);
        }
    
        /// <summary>
        /// Converts the value to the type as ChangeType does; false where it has no such form.
        /// </summary>
        public static bool TryChangeType(object value, Type type, out object result)
        {
            try
            {
                result = ChangeType(value, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                result = null;
                return false;
            }
        }

        public static bool TryConvertFromString(Type type, string data, out object result)
        {
            try
            {
                result = ConvertFromString(data, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                result = null;
                return false;
            }
        }
    }
}
