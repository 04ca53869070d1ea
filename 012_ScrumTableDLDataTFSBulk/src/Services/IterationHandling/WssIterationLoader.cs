/*
 * Builds the cache's iteration list from the TFS project's iteration tree. StartLoadIterationData
 * wraps the work in a monitor sub-progress and reports the outcome through the callback.
 * LoadIterationData collects the iteration nodes, then creates one CacheIteration per node and
 * adds it to context.LoadedIterations. Start and end dates come from the SharePoint context when
 * it is connected; otherwise they come from the IterationData held in the file-system context,
 * with the current time as the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.ErrorHandling;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services.SharePoint;
using ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling.Serialization;


namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    internal class WssIterationLoader : IterationLoaderBase
    {
        #region Constructors

        internal WssIterationLoader(IterationSchema schema)
            : base(schema)
        {}

        #endregion

        #region IIterationLoader Members

        internal override void StartLoadIterationData(IDataImportMonitor importMonitor, WorkItemDataLoader workItemDataLoader, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback)
        {
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(context, "context");
            PreCondition.AssertNotNull(callback, "callback");
            
            importMonitor.StartSubProgress(IterationLoadPart);

            // Any exception from loading ends the sub-progress with that error and is passed to
            // the callback instead of being thrown. The return keeps the success path from also
            // calling the callback.
            try
            {
                LoadIterationData(importMonitor, context);
            }
            catch (Exception e)
            {
                importMonitor.EndSubProgress(IterationLoadPart, e);
                callback(e);
                return;
            }

            importMonitor.EndSubProgress(IterationLoadPart, null);
            callback(null);
        }
        #endregion
        
        #region Private Methods

        private void LoadIterationData(IDataImportMonitor importMonitor, InitialDataCacheLoader.DataLoadContext context)
        {
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(context, "context");

            List<Node> idList = new List<Node>();

            // The recursive walk fills idList from the project's iteration root nodes, starting
            // from an empty dictionary on each load.
            LoadIterationsRecursive(idList, new Dictionary<string, Node>(), context.TfsProject.IterationRootNodes);

            // create iteration ids for all child nodes
            int i = 0;

            foreach (Node node in idList)
            {
                string iterationPathName = GetIterationPathName(node.Path);
                IterationDate date = GetStartAndEndDate(context, node.Id, iterationPathName);
                // The node id serves as both the string identifier and the numeric id. The value i
                // passes the node's zero-based position in idList, so iterations keep the order of
                // the walk.
                CacheIteration iteration = context.CacheProject.OwnerContext.ElementFactory.CreateIteration(node.Id.ConvertToString(), node.Id, i, iterationPathName, node.Path, date.StartDate, date.EndDate);

                context.LoadedIterations.Add(iteration);
                // Reports one-based progress; for example, 3 nodes give 1/3, 2/3 and 3/3.
                importMonitor.ReportProgress(IterationLoadPart, i + 1, idList.Count);
                i++;
            }
        }

        private IterationDate GetStartAndEndDate(InitialDataCacheLoader.DataLoadContext context, Int32 iterationId, String iterationPathName)
        {
            if (context.SharepointContext.IsConnected)
                return GetWssStartAndEndDate(context, iterationId, iterationPathName);

            return GetFileStartAndEndDate(context, iterationId);
                                                    
        }

        /// <summary>
        /// The file data is requested again for every node. An unmatched id or a null Iterations
        /// list yields DateTime.Now for both dates rather than an error.
        /// </summary>
        private IterationDate GetFileStartAndEndDate(InitialDataCacheLoader.DataLoadContext context, Int32 iterationId)
        {
            IterationData iterationData = context.FileSystemContext.GetData<IterationData>(context.CacheContext.Schema.IterationSchema);
            Iteration iteration = iterationData.Iterations != null ? iterationData.Iterations.Where(iteration1 => iteration1.IterationId == iterationId).FirstOrDefault() : null;

            if (iteration != null)
                return new IterationDate { EndDate = iteration.EndDate, StartDate = iteration.StartDate };

            return new IterationDate { EndDate = DateTime.Now, StartDate = DateTime.Now };
        }

        private IterationDate GetWssStartAndEndDate(InitialDataCacheLoader.DataLoadContext context, Int32 iterationId, String iterationPathName)
        {
            WssIteration iteration = context.SharepointContext.GetIterationOrDefault(iterationId, iterationPathName);
            return new IterationDate { EndDate = iteration.EndDate, StartDate = iteration.StartDate };
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// Plain pair of dates returned by the date lookups and passed straight to CreateIteration.
        /// </summary>
        private struct IterationDate
        {
            internal DateTime StartDate { get; set; }
            internal DateTime EndDate { get; set; }
        }

        #endregion
    }
}
