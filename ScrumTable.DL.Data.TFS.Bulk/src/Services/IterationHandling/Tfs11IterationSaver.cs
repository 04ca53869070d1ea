/*
 * Writes the start and end dates of each changed iteration to the server and marks that
 * iteration's entry in the sync table as succeeded or failed. Because a failure is logged and
 * reported instead of thrown, one bad iteration does not stop the rest from being saved.
 */
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    #region UsingDirectives
    #endregion

    /// <summary>
    /// Class <see cref="Tfs11IterationSaver"/> used to save iteration data to the TFS11 server.
    /// </summary>
    internal class Tfs11IterationSaver : IterationSaverBase
    {
        #region Constructors

        /// <summary>
        /// Constructor for class <see cref="Tfs11IterationSaver"/>.
        /// </summary>
        /// <param name="schema">The <see cref="IterationSchema"/> used to save iterations</param>
        internal Tfs11IterationSaver(IterationSchema schema)
            : base(schema)
        {
        }

        #endregion Constructors

        #region Methods

        internal override void SaveIterationData(TfsServerWrapper tfsContext, CacheDataChanges changes)
        {
            PreCondition.AssertNotNull(tfsContext, "tfsContext");
            PreCondition.AssertNotNull(changes, "changes");

            // Only the start and end dates are sent from each bucket; no other iteration fields
            // are written here.
            foreach (var iterBucket in changes.ChangedIterations.Values)
            {
                // The result is recorded under the element's UniqueId, so callers can tell which
                // iterations still need attention.
                if (TryStoreIteration(tfsContext, iterBucket))
                {
                    changes.IterationsToSync[iterBucket.Element.UniqueId].State =
                        CacheSavePairState.Succeeded;
                }
                else
                {
                    changes.IterationsToSync[iterBucket.Element.UniqueId].State =
                        CacheSavePairState.Failed;
                }
            }
        }

        /// <summary>
        /// Returns true when the server call completes and false when it throws, so no exception
        /// leaves this method.
        /// </summary>
        private bool TryStoreIteration(TfsServerWrapper tfsContext, CacheElementListEntryBucket<CacheIteration> iterBucket)
        {
            try
            {
                tfsContext.StructureService.SetIterationDates(iterBucket.Element.BackEndId, iterBucket.Element.StartTime, iterBucket.Element.EndTime);
                return true;
            }
            catch (System.Exception exc)
            {
                // If the bucket has no element, the log message uses an empty name and an id of
                // -1.
                Logger<DataSaveProcess>.Error(
                    string.Format(Resources.ExcDataSaveProcIterSaveFailed, iterBucket.Element != null ? iterBucket.Element.Name : string.Empty, iterBucket.Element != null ? iterBucket.Element.Id : -1), exc);
                return false;
            }
        }

        #endregion Methods
    }
}
