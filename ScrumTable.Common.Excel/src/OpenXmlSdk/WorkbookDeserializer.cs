/*
 * Reads an Excel workbook through ClosedXML into a DataSet, with one DataTable per worksheet.
 * LoadData keeps the open workbook and the new DataSet in fields, then runs LoadSheets before
 * LoadSheetData, because the second pass walks the tables the first pass created. In each sheet,
 * the first row with values sets up the columns. If it contains a cell equal to the id column
 * name, it becomes a header row that names the columns and sets the primary key. Otherwise columns
 * are named by letter and that row is loaded as data. Every following row becomes a DataRow of
 * DataValue cells holding value, hyperlink and cell reference.
 */
using System;
using System.Collections.Generic;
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
	// http://github.com/closedxml/closedxml
	internal class WorkbookDeserializer
	{
		/// <summary>
		/// Sheets whose name both starts and ends with this marker are skipped, such as "_config_".
		/// A sheet named just "_" is skipped too.
		/// </summary>
		private const string HiddenSheetIndicator = "_";
		private readonly string _idColumnName;
		/// <summary>
		/// These two fields are per-call state, valid only while LoadData runs, so one instance
		/// must not load two workbooks at once.
		/// </summary>
		private DataSet _resultWorkbook;
		private XLWorkbook _wbContext;

		internal WorkbookDeserializer(string idColumnName)
		{
			PreCondition.AssertNotNullOrEmpty(idColumnName, "idColumnName");

			_idColumnName = idColumnName;
		}

		internal DataSet LoadData(string workbookPath)
		{
			using (_wbContext = new XLWorkbook(workbookPath))
			{
				_resultWorkbook = new DataSet();
				_resultWorkbook.BeginInit();
				try
				{
					LoadSheets();
					LoadSheetData();
				}
				finally
				{
					_resultWorkbook.EndInit();
					// Marks every loaded row Unchanged, so a later GetChanges on this DataSet (as
					// WorkbookSerializer calls) returns only edits made after loading.
					_resultWorkbook.AcceptChanges();
				}
			}

			return _resultWorkbook;
		}

		private void LoadSheets()
		{
			foreach (var wsItem in _wbContext.Worksheets)
			{
				if (String.IsNullOrEmpty(wsItem.Name))
					continue;

				if (!(wsItem.Name.StartsWith(HiddenSheetIndicator) && wsItem.Name.EndsWith(HiddenSheetIndicator)))
				{
					_resultWorkbook.EnsureDataTable(wsItem.Name);
				}
			}
		}

		private void LoadSheetData()
		{
			IXLWorksheet outSheet;
			foreach (var table in _resultWorkbook.GetTables())
			{
				if (_wbContext.Worksheets.TryGetWorksheet(table.TableName, out outSheet))
				{
					// Stays true until the first row with values has been handled. Rows that fail
					// AccommodatesValues never count as the header row.
					bool lastOperationWasHeader = true;
					foreach (var row in outSheet.Rows())
					{
						if (row.AccommodatesValues())
						{
							if (lastOperationWasHeader)
							{
								if (HasHeaderRow(row))
								{
									LoadHeaderRowAsColumns(table, row);
								}
								else
								{
									// Without a header, the first row is data, so after the
									// letter-named columns are created it is loaded like any other
									// row.
									LoadGenericColumns(table, row);
									LoadSheetDataRow(table, row);
								}
								lastOperationWasHeader = false;
							}
							else
							{
								LoadSheetDataRow(table, row);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cells are keyed by zero-based column number, so column B maps to index 1. A column with
		/// no cell in this row gets a DataValue with null value and link, whose reference is built
		/// from the column caption and this row's number.
		/// </summary>
		private void LoadSheetDataRow(DataTable sheet, IXLRow sheetRow)
		{
			DataRow row = sheet.NewRow();
			var indexedEnumerable = sheetRow.Cells().Convert(cell => new KeyValuePair<int, IXLCell>(cell.Address.ColumnNumber - 1, cell));
			for (int colIdx = 0; colIdx < row.Table.Columns.Count; ++colIdx)
			{
				if (indexedEnumerable.ContainsKey(colIdx))
				{
					row[row.Table.Columns[colIdx]] = new DataValue(
						indexedEnumerable[colIdx].GetValueAvoidEmpty(),
						indexedEnumerable[colIdx].Hyperlink != null ? indexedEnumerable[colIdx].Hyperlink.ExternalAddress : null,
						CellReference.ToReference(indexedEnumerable[colIdx].Address.ColumnLetter,
						                          indexedEnumerable[colIdx].Address.RowNumber));
				}
				else
				{
					row[row.Table.Columns[colIdx]] = new DataValue(
						null,
						null,
						CellReference.ToReference(row.Table.Columns[colIdx].Caption,
						                          Convert.ToInt32(sheetRow.RowNumber())));
				}
			}
			// The row is added only if both checks pass; otherwise it is dropped without error.
			if (row.IsNotContainedByPrimaryKey() && row.AccommodatesValues())
				row.Table.Rows.Add(row);
		}

		/// <summary>
		/// A row counts as a header when any cell's value equals the id column name exactly.
		/// </summary>
		private bool HasHeaderRow(IXLRow row)
		{
			return !row.Cells().Where(cell => Equals(cell.Value, _idColumnName)).IsEmpty();
		}

		/// <summary>
		/// Walks every used cell of the whole worksheet, not just this row, so columns reach the
		/// widest used column. Several cells in one column set the same letter name, and the last
		/// one visited sets the cell reference.
		/// </summary>
		private void LoadGenericColumns(DataTable sheet, IXLRow row)
		{
			DataColumn newCol;
			row.Worksheet.CellsUsed().ForEach(cell =>
			                                  {
			                                  	newCol = sheet.GetColumn(cell.Address.ColumnNumber - 1);
			                                  	newCol.ColumnName = cell.Address.ColumnLetter;
			                                  	newCol.Caption = newCol.ColumnName;
			                                  	newCol.SetCellRef(CellReference.ToReference(cell.Address.ColumnLetter, cell.Address.RowNumber));
			                                  });
		}

		/// <summary>
		/// The primary key is every column named exactly as the id column. If there is none, an
		/// empty key array leaves the table without a key.
		/// </summary>
		private void LoadHeaderRowAsColumns(DataTable sheet, IXLRow row)
		{
			IList<DataColumn> primaryKeyColumns = new List<DataColumn>();
			foreach (var colMapping in IndexHeaderCellsAsColumnsByName(row))
			{
				DataColumn newCol;
				newCol = sheet.GetColumn(colMapping.Value.DataColumnIndex);
				newCol.ColumnName = colMapping.Key;
				newCol.Caption = colMapping.Value.ExcelCellRef.ColumnName;
				newCol.SetCellRef(colMapping.Value.ExcelCellRef);
				if (newCol.ColumnName == _idColumnName)
					primaryKeyColumns.Add(newCol);
			}

			sheet.PrimaryKey = primaryKeyColumns.ToArray();
		}

		/// <summary>
		/// Empty header cells take their column letter as name. Duplicate names grow suffixes
		/// cumulatively: three "Name" cells give "Name", "Name_1" and "Name_1_2".
		/// </summary>
		private IDictionary<string, CellToColumnMapping> IndexHeaderCellsAsColumnsByName(IXLRow row)
		{
			IDictionary<string, CellToColumnMapping> resultMap = new Dictionary<string, CellToColumnMapping>();
			foreach (var cell in row.Cells())
			{
				var cellRef = CellReference.ToReference(cell.Address.ColumnLetter, cell.Address.RowNumber);
				var cellValue = cell.GetValue<string>() ?? string.Empty;
				if (string.IsNullOrWhiteSpace(cellValue))
					cellValue = cellRef.ColumnName; // use column names if 'header cell' is empty.

				var astractedColName = cellValue;
				int i = 1;
				while (resultMap.ContainsKey(astractedColName))
				{
					astractedColName = astractedColName + "_" + i;
					++i;
				}
				resultMap[astractedColName] = new CellToColumnMapping
				                              {
				                              	DataColumnIndex = cell.Address.ColumnNumber - 1,
				                              	ExcelCell = cell,
				                              	ExcelCellRef = cellRef
				                              };
			}
			return resultMap;
		}

		private class CellToColumnMapping
		{
			internal int DataColumnIndex { get; set; }
			internal IXLCell ExcelCell { get; set; }
			internal CellReference ExcelCellRef { get; set; }
		}
	}
}
