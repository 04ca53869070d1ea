using System;
using System.Data;

namespace ScrumTable.Common.Excel.OpenXmlSdk.Extensions
{
    /// <summary>
    /// DataColumn utilities
    /// </summary>
    internal static class DataColumnUtil
    {
        /// <summary>
        /// Key shared by all three methods in the column's ExtendedProperties. Changing it hides
        /// references stored under the old key.
        /// </summary>
        private const String PropertyNameCellReference = "CellReference";

        #region Cell reference
        /// <summary>
        /// Sets the cell reference of a data column
        /// </summary>
        /// <param name="thisPtr">Reference to this instance</param>
        /// <param name="reference">The cell reference to set</param>
        internal static void SetCellRef(this DataColumn thisPtr, CellReference reference)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            // Assignment overwrites any earlier reference. Storing null keeps the key, so
            // HasCellRef stays true while GetCellRef returns null.
            thisPtr.ExtendedProperties[PropertyNameCellReference] = reference;
        }

        /// <summary>
        /// Gets the cell reference
        /// </summary>
        /// <param name="thisPtr">Reference to this instance</param>
        /// <returns>Cell reference or NULL if not set at the time of call</returns>
        internal static CellReference GetCellRef(this DataColumn thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            if (!thisPtr.HasCellRef())
            {
                return null;
            }
            // The as cast returns null rather than throwing when a value of another type sits
            // under this key.
            return thisPtr.ExtendedProperties[PropertyNameCellReference] as CellReference;
        }

        /// <summary>
        /// Determines whether there is a cell reference set
        /// </summary>
        /// <param name="thisPtr">Reference to this instance</param>
        /// <returns>True if there is a cell reference set</returns>
        internal static bool HasCellRef(this DataColumn thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.ExtendedProperties.ContainsKey(PropertyNameCellReference);
        }
        #endregion
    }
}
