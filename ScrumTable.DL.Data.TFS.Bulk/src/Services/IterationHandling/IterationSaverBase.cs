using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    #region UsingDirectives
    #endregion

    ///<summary>
    /// Base class for iteration saving classes.
    ///</summary>
    internal abstract class IterationSaverBase
    {
        #region Fields (1)

        /// <summary>
        /// Schema handed to derived savers; the constructor guarantees it is never null.
        /// </summary>
        protected readonly IterationSchema Schema;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor for base class <see cref="IterationSaverBase"/>.
        /// </summary>
        /// <param name="schema">The <see cref="IterationSchema"/> used to save iterations</param>
        internal IterationSaverBase(IterationSchema schema)
        {
            PreCondition.AssertNotNull(schema, "schema");
            this.Schema = schema;
        }

        #endregion Constructors

        #region Methods (1)

        /// <summary>
        /// Implementations write the changed iterations in the changes to the server and record an
        /// outcome for each one.
        /// </summary>
        internal abstract void SaveIterationData(TfsServerWrapper tfsContext, CacheDataChanges changes);

        #endregion Methods
    }
}
