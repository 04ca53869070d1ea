/*
 * Names the kinds of field value and maps them to and from the CLR types that hold them. The
 * mapping loses detail both ways. ToClassType folds Decimal, Double and Float into double and the
 * text-like kinds into string. TryToDataType sends double, decimal and float back to Decimal and
 * any unlisted type to String, so a round trip need not return the kind it started from.
 */
using System;
using ScrumTable.Common.Collections;

namespace ScrumTable.Common.Data
{
    /// <summary>
    /// The kind of value a field holds, as schemata and back ends name it.
    /// </summary>
    public enum DataType
    {
        String,
        Integer,
        Decimal,
        Double,
        Float,
        Boolean,
        DateTime,
        Guid,
        Text,
        PlainText,
        Html,
        XmlData,
        OldRichText,
        TreePath,
        History,
        Picklist,
        Uri,
        Reference
    }

    public static class DataTypeConverter
    {
        /// <summary>
        /// The class that holds a value of the data type.
        /// </summary>
        public static Type ToClassType(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Integer: return typeof(int);
                case DataType.Decimal:
                case DataType.Double:
                case DataType.Float: return typeof(double);
                case DataType.Boolean: return typeof(bool);
                case DataType.DateTime: return typeof(DateTime);
                case DataType.Guid: return typeof(Guid);
                case DataType.Uri: return typeof(Uri);
                case DataType.Reference: return typeof(ValueChain<string>);
                // Kinds not listed, such as Html, TreePath or Picklist, are held as string.
                default: return typeof(string);
            }
        }

        /// <summary>
        /// The data type whose values are of the given class.
        /// </summary>
        public static DataType TryToDataType(Type classType)
        {
            if (classType == typeof(int)) { return DataType.Integer; }
            if (classType == typeof(double) || classType == typeof(decimal) || classType == typeof(float)) { return DataType.Decimal; }
            if (classType == typeof(bool)) { return DataType.Boolean; }
            if (classType == typeof(DateTime)) { return DataType.DateTime; }
            if (classType == typeof(Guid)) { return DataType.Guid; }
            if (classType == typeof(Uri)) { return DataType.Uri; }
            // Only the exact type ValueChain<string> maps to Reference; MultiValueChain<string>
            // and unlisted types such as long fall through to String.
            if (classType == typeof(ValueChain<string>)) { return DataType.Reference; }
            return DataType.String;
        }

        public static DataType ParseDataType(string name)
        {
            PreCondition.AssertNotNullOrEmpty(name, "name");
            // Matching ignores case, e.g. "integer" gives Integer, and a numeric string such as
            // "1" is accepted too; an unknown name makes Enum.Parse throw ArgumentException.
            return (DataType)Enum.Parse(typeof(DataType), name, true);
        }
    }
}
