using System;
using System.Data;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;

namespace ScrumTable.DL.Data.Excel.Services.Excel
{
    /// <summary>
    /// A enum value definition sheet
    /// </summary>
    internal class SheetValueDefinition
    {
        /// <summary>
        /// Gets the default value if provided
        /// </summary>
        internal object DefaultValue { get; private set; }

        /// <summary>
        /// A enum values
        /// </summary>
        internal IList<object> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Holds the enum values
        /// </summary>
        private readonly IList<object> _values = new List<object>();

        /// <summary>
        /// Default marker
        /// </summary>
        private const string DefaultMarker = "*";

        /// <summary>
        /// The type of value
        /// </summary>
        private readonly Type _valueType = typeof(string);

        /// <summary>
        /// Creates a instance of SheetMetaValueDefinition
        /// </summary>
        /// <param name="sheetValueDefinition">A excel sheet data source</param>
        /// <param name="rowDataType">The type of cell/data value used</param>
        internal SheetValueDefinition(DataRow sheetValueDefinition, Type rowDataType = null)
        {
            PreCondition.AssertNotNull(sheetValueDefinition, "sheetValueDefinition");

            if (rowDataType != null)
            {
                _valueType = rowDataType;
            }

            // Values are read from the row once, at construction. The parameterless overload
            // leaves the lists empty and DefaultValue null.
            InitMetaValues(sheetValueDefinition);
        }

        /// <summary>
        /// An overload for SheetMetaValueDefinition constructor (not initialized)
        /// </summary>
        /// <param name="rowDataType">The type of cell/data value used</param>
        internal SheetValueDefinition(Type rowDataType = null)
        {
            if (rowDataType != null)
            {
                _valueType = rowDataType;
            }
        }

        /// <summary>
        /// A value checking if the stored enum value in excel is a default.
        /// Which are marked with trailing *.
        /// </summary>
        /// <param name="value">A enum value given in stored string representation</param>
        /// <returns>True if value is the default else False</returns>
        internal static bool IsDefaultValue(string value)
        {
            // Only a trailing marker counts, e.g. "Done*" is a default and "*Done" is not.
            return !string.IsNullOrEmpty(value) && value.EndsWith(DefaultMarker);
        }

        /// <summary>
        /// Encapsulates the conversion rules of an default enum value to be serialized as excel string value
        /// </summary>
        /// <param name="value">The value that needs the default not</param>
        /// <returns>A serializable string representation of the given value</returns>
        internal static string ToDefaultValue(object value)
        {
            // E.g. "Done" becomes "Done*", the inverse of GetValueFromDefaultValue.
            return value.ConvertToString() + DefaultMarker;
        }

        /// <summary>
        /// Encapsulates the conversion rules to get a default value from an excel string representation
        /// </summary>
        /// <param name="value">An excel string representation</param>
        /// <returns>The default value from the given excel representation if not NULL, empty string otherwise</returns>
        internal static string GetValueFromDefaultValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The value must end with the marker. Only its length is cut off, then whitespace is
            // trimmed, e.g. "Done *" becomes "Done". An empty string throws because the length
            // becomes negative.
            return value.Substring(0, value.Length - DefaultMarker.Length).Trim();
        }

        /// <summary>
        /// Initializes the values and the default values of an enum value sheet
        /// </summary>
        /// <param name="sheetValueDefinition">An excel data source</param>
        private void InitMetaValues(DataRow sheetValueDefinition)
        {
            // The first column (index 0) is never read as a value, and empty cells are skipped.
            sheetValueDefinition.GetColumns<DataValue>().ForEachIndex((idx, col) =>
            {
                string metaValue = col.Value != null ? col.Value.ConvertToString() : string.Empty;

                if (idx != 0 && !string.IsNullOrEmpty(metaValue))
                {
                    if (IsDefaultValue(metaValue))
                    {
                        object convertedValue;

                        // Defaults are parsed from the text without the marker. Other values are
                        // converted from the raw cell. Failed conversions are dropped silently.
                        if (ObjectUtil.TryConvertFromString(_valueType, GetValueFromDefaultValue(metaValue), out convertedValue))
                        {
                            // With several marked cells the last one becomes DefaultValue, but all
                            // of them are added to Values.
                            DefaultValue = convertedValue;
                            Values.Add(convertedValue);
                        }
                    }
                    else
                    {
                        object convertedValue;

                        if (ObjectUtil.TryChangeType(col.Value, _valueType, out convertedValue))
                        {
                            Values.Add(convertedValue);
                        }
                    }
                }
            });
        }
    }
}
