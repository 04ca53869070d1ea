/*
 * Extension helpers for DataTables whose cells hold DataValue objects. They look up rows by
 * integer key through the table's primary key, find a row by the text of its first cell, and grow
 * the column list on demand.
 */
using System.Data;
using System.Linq;
using ScrumTable.Common.Data;

namespace ScrumTable.Common.Excel.OpenXmlSdk.Extensions
{
	public static class DataTableUtil
	{
		/// <summary>
		/// A table without a primary key returns false without searching. Rows.Find would throw in
		/// that case, so the key check must come first.
		/// </summary>
		public static bool ContainsRow(this DataTable thisPtr, int id)
		{
			return thisPtr.HasPrimaryKey() && thisPtr.Rows.Find(DataValue.ToValue(id)) != null;
		}

		/// <summary>
		/// The out value stays null whenever the method returns false.
		/// </summary>
		public static bool TryGetRowById(this DataTable thisPtr, int id, out DataRow result)
		{
			result = null;
			if (thisPtr.HasPrimaryKey())
			{
				result = thisPtr.Rows.Find(DataValue.ToValue(id));
				return result != null;
			}
			return false;
		}

		/// <summary>
		/// Only the first DataValue column of each row is compared, using its string form. Rows
		/// with no DataValue columns are skipped, and the first match or null is returned.
		/// </summary>
		public static DataRow SearchForRow(this DataTable thisPtr, string firstColumnValue)
		{
			PreCondition.AssertNotNull(thisPtr, "thisPtr");

			return thisPtr.GetRows()
			              .Select(dataRow => new
			              {
			              	dataRow,
			              	dataRowValues = dataRow.GetColumns<DataValue>()
			              })
			              .Where(y => y.dataRowValues.FirstOrDefault() != default(DataValue) && ObjectUtil.ConvertToString(y.dataRowValues.First().Value, default(System.Predicate<object>), default(System.Func<object, string>)) == firstColumnValue)
			              .Select(y => y.dataRow)
			              .FirstOrDefault();
		}

		/// <summary>
		/// Appends non-nullable DataValue columns until the index exists. For example, with 2
		/// columns and index 4, three columns are added.
		/// </summary>
		internal static DataColumn GetColumn(this DataTable thisPtr, int columnIdx)
		{
			PreCondition.AssertNotNull(thisPtr, "thisPtr");

			while (columnIdx >= thisPtr.Columns.Count)
				thisPtr.Columns.Add(new DataColumn {DataType = typeof (DataValue), DefaultValue = DataValue.Empty, AllowDBNull = false});

			return thisPtr.Columns[columnIdx];
		}
	}
}
