using System;
using System.Linq;
using System.Data;

namespace ScrumTable.Common.Excel
{
    /// <summary>
    /// Workbook (de)serializer interface
    /// </summary>
    public interface IWorkbookSerializer
    {
        /// <summary>
        /// Gets the workbook identifying moniker
        /// </summary>
        String Moniker { get; }

        /// <summary>
        /// Deserializes the project from the work book
        /// </summary>
        /// <returns>The deserialized data set or NULL</returns>
        /// <exception cref="InvalidOperationException">Thrown if invalid workbooks is encountered during deserialization</exception>
        DataSet Deserialize();

        /// <summary>
        /// Serializes the head data set to the workbook
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurs during serialization</exception>
        void Serialize();
    }
}
