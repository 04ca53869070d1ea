using System.Globalization;

namespace ScrumTable.Common.Excel
{
    /// <summary>
    /// The place of a cell in a worksheet: its column letters and row number, e.g. "B7".
    /// </summary>
    public class CellReference
    {
        private CellReference(string columnName, int rowNumber)
        {
            ColumnName = columnName;
            RowNumber = rowNumber;
        }

        public string ColumnName { get; private set; }

        public int RowNumber { get; private set; }

        public static CellReference ToReference(string columnName, int rowNumber)
        {
            PreCondition.AssertNotNullOrEmpty(columnName, "columnName");
            return new CellReference(columnName, rowNumber);
        }

        public override string ToString()
        {
            return ColumnName + RowNumber.ToString(CultureInfo.InvariantCulture);
        }
    }
}
