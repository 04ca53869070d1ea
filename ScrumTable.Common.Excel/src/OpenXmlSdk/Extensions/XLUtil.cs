using System.Linq;
using ClosedXML.Excel;

namespace ScrumTable.Common.Excel.OpenXmlSdk.Extensions
{
    /// <summary>
    /// Helpers on the rows and cells of a workbook.
    /// </summary>
    internal static class XLUtil
    {
        internal static bool AccommodatesValues(this IXLRow thisPtr)
        {
            return thisPtr.Cells().Any(cell => !cell.IsEmpty());
        }

        /// <summary>
        /// The value of the cell; null for an empty cell.
        /// </summary>
        internal static object GetValueAvoidEmpty(this IXLCell thisPtr)
        {
            return thisPtr.IsEmpty() ? null : thisPtr.Value;
        }

        internal static bool IsCalculated(this IXLCell thisPtr)
        {
            return thisPtr.HasFormula;
        }

        /// <summary>
        /// The first used row whose cell in the given column holds the given text.
        /// </summary>
        internal static IXLRow SearchForXLRow(this IXLWorksheet thisPtr, string columnName, string value)
        {
            return thisPtr.RowsUsed().FirstOrDefault(row => row.Cell(columnName).GetString() == value);
        }

        internal static IXLRow GetNextEmptyRow(this IXLWorksheet thisPtr)
        {
            IXLRow lastRow = thisPtr.LastRowUsed();
            return thisPtr.Row((lastRow == null) ? 1 : lastRow.RowNumber() + 1);
        }
    }
}
