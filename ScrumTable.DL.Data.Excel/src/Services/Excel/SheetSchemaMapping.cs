using System.Data;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Excel.Services.Excel
{
    /// <summary>
    /// Stores the mapping of sheet schema information in the excel file with the  wrappers.
    /// </summary>
    internal class SheetSchemaMapping : SheetMapping
    {
        /// <summary>
        /// The schema info associated with the sheet.
        /// </summary>
        internal SchemaBase Schema { get; private set; }

        /// <summary>
        /// A constructor for SheetMapping
        /// </summary>
        /// <param name="workbookData">Instance of excel data set in runtime</param>
        /// <param name="schema">Associated schema</param>
        /// <param name="idIncrementSeed">The incremental seeding value for the new ids to be stored in the excel sheet </param>
        internal SheetSchemaMapping(DataSet workbookData, SchemaBase schema, int idIncrementSeed)
            : base(workbookData, schema.SchemaMappedName, idIncrementSeed)
        {
            // The sheet name is taken from the schema's mapped name.
            Schema = schema;
        }
    }

    /// <summary>
    /// Strongly typed schema mapping
    /// </summary>
    /// <typeparam name="T">Schmeatype</typeparam>
    internal class SheetSchemaMapping<T> : SheetSchemaMapping where T : SchemaBase
    {
        /// <summary>
        /// The strongly typed schema info associated with the sheet.
        /// </summary>
        internal T SchemaTyped { get; private set; }

        /// <summary>
        /// A constructor for SheetMapping
        /// </summary>
        /// <param name="workbookData">Instance of excel data set in runtime</param>
        /// <param name="schema">Associated schema info</param>
        /// <param name="idIncrementSeed">The incremental seeding value for the new ids to be stored in the excel sheet </param>
        internal SheetSchemaMapping(DataSet workbookData, T schema, int idIncrementSeed)
            : base(workbookData, schema, idIncrementSeed)
        {
            // Holds the same schema object as Schema, typed as T so callers need no cast.
            this.SchemaTyped = schema;
        }
    }
}
