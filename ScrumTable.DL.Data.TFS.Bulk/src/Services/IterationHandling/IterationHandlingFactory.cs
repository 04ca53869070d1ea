/*
 * Creates the iteration loader and saver for a schema. Both methods assert the schema is non-null
 * and return the Tfs11 implementation whatever the schema contains.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    static class IterationHandlingFactory
    {
        internal static IterationLoaderBase CreateIterationLoader(IterationSchema schema)
        {
            PreCondition.AssertNotNull(schema, "schema");

            return new Tfs11IterationLoader(schema);
        }

        internal static IterationSaverBase CreateIterationSaver(IterationSchema schema)
        {
            PreCondition.AssertNotNull(schema, "schema");

            return new Tfs11IterationSaver(schema);
        }
    }
}
