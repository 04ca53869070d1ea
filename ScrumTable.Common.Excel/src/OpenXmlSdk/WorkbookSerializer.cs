/*
 * Writes the pending changes of a DataSet back into an existing workbook file and saves it in
 * place. Only tables with a worksheet of the same name are written, and deleted rows are skipped.
 * Each remaining row goes to its recorded sheet row, else to the row found by its id value, else
 * to the next empty row. A cell is written only if its column has a cell reference and the target
 * cell is not calculated.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClosedXML.Excel;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;

namespace ScrumTable.Common.Excel.OpenXmlSdk
{
	// http://www.codeproject.com/Articles/7781/How-To-Persist-ADO-NET-DataSet-and-DataTable-to-XM
	// http://msdn.microsoft.com/en-us/library/office/cc880951.aspx
	// http://github.com/closedxml/closedxml
	internal class WorkbookSerializer
	{
		private readonly string _idColumnName;
		private DataSet _changes;
		private XLWorkbook _wbContext;

		internal WorkbookSerializer(string idColumnName)
		{
			PreCondition.AssertNotNullOrEmpty(idColumnName, "idColumnName");

			_idColumnName = idColumnName;
		}

		internal void SaveData(string moniker, DataSet toSerialize)
		{
			PreCondition.AssertNotNullOrEmpty(moniker, "moniker");
			PreCondition.AssertNotNull(toSerialize, "toSerialize");


			using (_wbContext = new XLWorkbook(moniker))
			{
				// GetChanges yields null when nothing changed, and the workbook is then saved
				// unaltered.
				_changes = toSerialize.GetChanges();
				if (_changes != null)
				{
					foreach (var dataTable in _changes.Tables.Cast<DataTable>())
						SaveDataTable(dataTable);
				}

				_wbContext.Save();
			}
		}

		private void SaveDataTable(DataTable toSave)
		{
			IXLWorksheet sheet;
			if (!_wbContext.Worksheets.TryGetWorksheet(toSave.TableName, out sheet))
				return;

			// Deleted rows are filtered out here, so deletions leave the sheet's rows in place.
			foreach (var dataRow in toSave.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted))
				SaveModifiedRow(sheet, dataRow);
		}

		private void SaveModifiedRow(IXLWorksheet sheet, DataRow source)
		{
			IXLRow target = RetrieveTarget(sheet, source);
			if (target != null)
				SaveRow(source, target);
			else
				SaveRow(source, sheet.GetNextEmptyRow());
		}

		private void SaveRow(DataRow source, IXLRow target)
		{
			// Columns without a cell reference are not written. The target cell is found by the
			// column letter stored in that reference.
			var validColumns = source.Table.GetColumns().Where(dataColumn => dataColumn.GetCellRef() != null);
			validColumns.ForEach(dataColumn =>
			{
				DataValue dataValue = (DataValue) source[dataColumn];
				IXLCell targetCell = target.Cell(dataColumn.GetCellRef().ColumnName);
				// Calculated cells are left alone, so their formulas survive the save.
				if (targetCell.IsCalculated() == false)
				{
					targetCell.Value = dataValue.Value;
					// A DataValue without a link clears any existing hyperlink on the cell.
					targetCell.Hyperlink = dataValue.Link != null ? new XLHyperlink(dataValue.Link) : null;
				}
			});
		}

		private IXLRow RetrieveTarget(IXLWorksheet sheet, DataRow source)
		{
			IXLRow row = RetrieveTargetRowByIndex(sheet, source.GetReferencedRowIndex());
			if (row == null)
				row = RetrieveTargetRowByIdColumnValue(sheet, source);

			return row;
		}

		private IXLRow RetrieveTargetRowByIndex(IXLWorksheet sheet, int rowIndex)
		{
			// A row index of -1 means none was recorded, which sends the lookup on to the id
			// search.
			return rowIndex != -1 ? sheet.Row(rowIndex) : null;
		}

		private IXLRow RetrieveTargetRowByIdColumnValue(IXLWorksheet sheet,
		                                                DataRow source)
		{
			// The id search runs only when the row has a key value, the table has a primary key,
			// and the id column exists with a cell reference. It then searches that column's
			// letter for the key's string form.
			object idColumnValue = source.TryGetFirstPrimaryKey<object>(null);
			if (idColumnValue != null &&
			    source.Table.HasPrimaryKey() &&
			    source.Table.Columns.Contains(_idColumnName) &&
			    source.Table.Columns[_idColumnName].HasCellRef())
			{
				return sheet.SearchForXLRow(
					source.Table.Columns[_idColumnName].GetCellRef().ColumnName,
					ObjectUtil.ConvertToString(idColumnValue, default(System.Predicate<object>), default(System.Func<object, string>)));
			}
			return null;
		}
	}
}
