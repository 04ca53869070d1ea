using System.Data;
using ScrumTable.Common;
using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Excel.Services.Excel
{
    /// <summary>
    /// Stores the mapping of sheet info in the excel file with the wrappers.
    /// </summary>
    internal class SheetMapping
    {
        /// <summary>
        /// Provides the Excel data set the sheet maps to
        /// </summary>
        private readonly DataSet _workbook;

        /// <summary>
        /// Provides the associated excel Sheet
        /// </summary>
        private readonly string _sheetName;

        /// <summary>
        /// A value indicating whether this mapping is contained in excel file
        /// </summary>
        internal bool IsContained 
        {
            // A null sheet name is never contained. Sheet is then null, so row access requires
            // IsContained to be true.
            get { return _sheetName != null && _workbook.Tables.Contains(_sheetName); }
        }

        /// <summary>
        /// Provides the excel data table
        /// </summary>
        internal DataTable Sheet
        {
            get { return IsContained ? _workbook.Tables[_sheetName] : null; }
        }

        /// <summary>
        /// Holds the last value of  ID increment provided by Sheet
        /// </summary>
        private int _lastId;

        /// <summary>
        /// Defines the sheet ID incremental seed
        /// </summary>
        private readonly int _idSeed;

        /// <summary>
        /// A constructor for IterationsSheet mapping
        /// </summary>
        /// <param name="workbookData">Instance of excel data set in runtime</param>
        /// <param name="sheetName">Associated sheet in excel file</param>
        /// <param name="idIncrementSeed">The incremental seeding value for the new ids to be stored in the excel sheet </param>
        internal SheetMapping(DataSet workbookData, string sheetName, int idIncrementSeed)
        {
            PreCondition.AssertNotNull(workbookData, "workbookData");

            _workbook = workbookData;
            _sheetName = sheetName;
            // ID allocation starts at the seed and only moves upward, so IDs below the seed are
            // never handed out.
            _lastId = idIncrementSeed;
            _idSeed = idIncrementSeed;
        }

        /// <summary>
        /// Retrieves or creates a new data row depending on if the given element id was already 
        /// stored before
        /// </summary>
        /// <param name="elementId">A cache element unique identity scheme</param>
        /// <returns>A valid data source contained in excel sheet or newly created</returns>
        internal DataRow GetOrCreateDataRow(ref int elementId)
        {
            DataRow retrievedRow;
            // An ID of -1 is never found, so it always leads to a new row.
            if (!TryGetById(elementId, out retrievedRow))
            {
                // we need a new id for a new element, otherwise the existing one may be kept
                elementId = GetNextIdValue();
                retrievedRow = Sheet.NewRow();
                retrievedRow.SetFirstPrimaryKey(elementId);
                Sheet.Rows.Add(retrievedRow);                
            }

            return retrievedRow;
        }

        /// <summary>
        /// Retrieves a row for the given RefID out of a data set,
        /// including all possible special caseds.
        /// </summary>
        /// <param name="refId">The element ref ID</param>
        /// <param name="retrievedRow">The retrieved row.</param>
        /// <returns>A value indicating whether the provided RefID was indeed found.</returns>
        internal bool TryGetByRefId(string refId, out DataRow retrievedRow)
        {
            retrievedRow = null;

            // A null or empty ref ID counts as not found.
            if (!string.IsNullOrEmpty(refId) && TryGetById(RefIdConverter.FromRefId(refId), out retrievedRow))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieves a row for the given ID out of a data set,
        /// including all possible special caseds.
        /// </summary>
        /// <param name="id">The element ID</param>
        /// <param name="retrievedRow">The retrieved row.</param>
        /// <returns>A value indicating whether the provided ID was indeed found.</returns>        
        internal bool TryGetById(int id, out DataRow retrievedRow)
        {
            retrievedRow = null;
            // -1 marks an element that has no ID yet.
            if (id != -1 && Sheet.TryGetRowById(id, out retrievedRow))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the next unused ID in a sheet or table data set.
        /// </summary>
        /// <returns>An unused ID</returns>
        private int GetNextIdValue()
        {
            // An empty sheet always yields the seed, whatever _lastId holds.
            if (Sheet.Rows.Count == 0)
            {
                return _idSeed;
            }

            // Scans upward from the last handed-out ID, e.g. seed 100 and rows 100 and 101 give
            // 102. The returned ID is not reserved until its row is added.
            while (Sheet.ContainsRow(_lastId))
            {
                _lastId++;
            }

            return _lastId;
        }
    }
}
