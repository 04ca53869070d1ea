using ScrumTable.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.Schema.Serialization;

namespace ScrumTable.DL.Data.Schema
{
    public static class SchemaFactory
    {
        /// <summary>
        /// The program's schema with the names and fields the schemata file gives it.
        /// </summary>
        public static ScrumTableV1Schema CreateSchema(SchemataRoot schemata)
        {
            PreCondition.AssertNotNull(schemata, "schemata");
            return new ScrumTableV1Schema(schemata);
        }
    }
}
