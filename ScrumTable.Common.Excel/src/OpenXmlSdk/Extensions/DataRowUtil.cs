using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ScrumTable.Common.Data;

namespace ScrumTable.Common.Excel.OpenXmlSdk.Extensions
{
    /// <summary>
    /// Reads and writes the cell values (DataValue) of a worksheet row by column name.
    /// </summary>
    public static class DataRowUtil
    {
        public static IEnumerable<T> GetColumns<T>(this DataRow thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.ItemArray.OfType<T>();
        }

        /// <summary>
        /// The cell of the column; DataValue.Empty where the sheet has no such column.
        /// </summary>
        public static DataValue GetColumnValue(this DataRow thisPtr, string columnName)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return (columnName != null && thisPtr.Table.Columns.Contains(columnName)) ? (thisPtr[columnName] as DataValue ?? DataValue.Empty) : DataValue.Empty;
        }

        public static T GetColumnValue<T>(this DataRow thisPtr, string columnName)
        {
            return thisPtr.GetColumnValue(columnName, default(T));
        }

        /// <summary>
        /// The value of the column as T; the default where it is empty or of no T form.
        /// </summary>
        public static T GetColumnValue<T>(this DataRow thisPtr, string columnName, T defaultValue)
        {
            object value;
            return thisPtr.TryGetColumnValue(typeof(T), columnName, out value) ? (T)value : defaultValue;
        }

        public static bool TryGetColumnValue(this DataRow thisPtr, Type type, string columnName, out object value)
        {
            object cellValue = thisPtr.GetColumnValue(columnName).Value;
            value = null;
            if (cellValue == null)
            {
                return false;
            }
            if (type == typeof(string))
            {
                value = ObjectUtil.ConvertToString(cellValue);
                return true;
            }
            return ObjectUtil.TryChangeType(cellValue, type, out value) && value != null;
        }

        /// <summary>
        /// Writes the value (and link) into the row's cell of the column, where the sheet has it.
        /// </summary>
        public static void SetColumnValue(this DataRow thisPtr, string columnName, object value, Uri link = null)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            if (columnName == null || !thisPtr.Table.Columns.Contains(columnName))
            {
                return;
            }
            thisPtr[columnName] = new DataValue(value, link, thisPtr.GetColumnValue(columnName).CellRef);
        }

        public static T TryGetFirstPrimaryKey<T>(this DataRow thisPtr, T defaultValue)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            DataColumn[] key = thisPtr.Table.PrimaryKey;
            return (key == null || key.Length == 0) ? defaultValue : thisPtr.GetColumnValue(key[0].ColumnName, defaultValue);
        }

        public static void SetFirstPrimaryKey(this DataRow thisPtr, object value)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            thisPtr.SetColumnValue(thisPtr.Table.PrimaryKey[0].ColumnName, value);
        }

        /// <summary>
        /// Tells whether any cell of the row holds a value.
        /// </summary>
        public static bool AccommodatesValues(this DataRow thisPtr)
        {
            return thisPtr.GetColumns<DataValue>().Any(value => value.ToString().Length > 0);
        }

        /// <summary>
        /// Tells whether the table holds no row with the key of this one.
        /// </summary>
        public static bool IsNotContainedByPrimaryKey(this DataRow thisPtr)
        {
            DataColumn[] key = thisPtr.Table.PrimaryKey;
            return key == null || key.Length == 0 || thisPtr.Table.Rows.Find(key.Select(column => thisPtr[column]).ToArray()) == null;
        }

        /// <summary>
        /// The number of the worksheet row the row was read from; -1 for a new row.
        /// </summary>
        public static int GetReferencedRowIndex(this DataRow thisPtr)
        {
            DataValue read = thisPtr.GetColumns<DataValue>().FirstOrDefault(value => value.CellRef != null);
            return (read == null) ? -1 : read.CellRef.RowNumber;
        }
    }
}
