using System.Data;

namespace ScrumTable.Common.Excel.OpenXmlSdk
{
    /// <summary>
    /// Reads an .xlsx workbook into a DataSet (a table per visible sheet, the "Id" column as key)
    /// and writes the changes made to that DataSet back into the workbook.
    /// </summary>
    public class OpenXmlWorkbookSerializer : IWorkbookSerializer
    {
        private const string IdColumnName = "Id";

        private DataSet _workbook;

        public OpenXmlWorkbookSerializer(string moniker)
        {
            PreCondition.AssertNotNullOrEmpty(moniker, "moniker");
            Moniker = moniker;
        }

        public string Moniker { get; private set; }

        public DataSet Deserialize()
        {
            _workbook = new WorkbookDeserializer(IdColumnName).LoadData(Moniker);
            return _workbook;
        }

        public void Serialize()
        {
            PreCondition.AssertNotNull(_workbook, "workbook");
            new WorkbookSerializer(IdColumnName).SaveData(Moniker, _workbook);
            _workbook.AcceptChanges();
        }
    }
}
