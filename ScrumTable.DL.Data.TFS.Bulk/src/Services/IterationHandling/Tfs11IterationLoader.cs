/*
 * Loads the project's iterations into the cache during the initial data load.
 * StartLoadIterationData wraps the work in sub-progress reporting and reports success or the
 * caught exception through the callback instead of throwing. LoadIterationData flattens the
 * iteration node tree, reads start and finish dates from the structure service's XML, and creates
 * one cache iteration per node with a running index. Reading the dates is best effort. If it
 * fails, the failure is logged and every iteration gets the current time as both dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Xml;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    class Tfs11IterationLoader : IterationLoaderBase
    {
        private const string IterationStructureNodeTree = "Iteration";

        /// <summary>
        /// Dates of one structure node, keyed by its NodeID attribute.
        /// </summary>
        class IterationNodeData
        {
            internal String Id { get; set; }
            internal DateTime StartDate { get; set; }
            internal DateTime FinishDate { get; set; }
        }

        #region Construction and Destruction

        internal Tfs11IterationLoader(IterationSchema schema) : base(schema)
        {
        }

        #endregion

        internal override void StartLoadIterationData(IDataImportMonitor importMonitor, WorkItemDataLoader workItemDataLoader, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback)
        {
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(workItemDataLoader, "workItemDataLoader");
            PreCondition.AssertNotNull(context, "context");
            PreCondition.AssertNotNull(callback, "callback");

            // Sub-progress is started before the work and ended exactly once on each path, with
            // the exception on failure or null on success.
            importMonitor.StartSubProgress(IterationLoadPart);
            try
            {
                LoadIterationData(importMonitor, context);
            }
            catch (Exception e)
            {
                importMonitor.EndSubProgress(IterationLoadPart, e);
                callback.Invoke(e);
                // Returning early keeps the callback from being called a second time with null.
                return;
            }

            importMonitor.EndSubProgress(IterationLoadPart, null);
            callback.Invoke(null);
        }

        private void LoadIterationData(IDataImportMonitor importMonitor, InitialDataCacheLoader.DataLoadContext context)
        {
            List<Node> iterationNodes = new List<Node>();
            // Fills iterationNodes with the flattened tree. The order of this list sets each
            // iteration's index.
            LoadIterationsRecursive(iterationNodes, new Dictionary<string, Node>(), context.TfsProject.IterationRootNodes);
            IDictionary<string, IterationNodeData> iterationInfos = TryGetIterationInfo(context);
            // Taken once, so every iteration without dates shares the same timestamp.
            DateTime defaultDateTime = DateTime.Now;
            int index = 0;
            foreach (Node iterationNode in iterationNodes)
            {
                string iterationName = GetIterationPathName(iterationNode.Path);
                // Looks up the node's Uri text among the NodeID keys gathered by
                // TryGetIterationInfo. With no entry, or when that method returned null, both
                // dates fall back to defaultDateTime.
                IterationNodeData iterationInfo = iterationInfos != null ? iterationInfos.TryGetValue(iterationNode.Uri.ToString()) : null;

                // The index is the position in the flattened list. Example: the third node gets
                // index 2 and reports progress 3 of N.
                var iteration = context.CacheProject.OwnerContext.ElementFactory.CreateIteration(iterationNode.Uri.ToString(), iterationNode.Id, index, iterationName, iterationNode.Path,
                                                                       iterationInfo != null ? iterationInfo.StartDate : defaultDateTime,
                                                                       iterationInfo != null ? iterationInfo.FinishDate : defaultDateTime);
                context.LoadedIterations.Add(iteration);
                importMonitor.ReportProgress(IterationLoadPart, index + 1, iterationNodes.Count);
                index++;
            }
        }

        private IDictionary<string, IterationNodeData> TryGetIterationInfo(InitialDataCacheLoader.DataLoadContext context)
        {
            IDictionary<string, IterationNodeData> iterationDates = new Dictionary<string, IterationNodeData>();
            try
            {
                DateTime defaultDate = DateTime.Now;
                // Picks the structure named "Iteration". If there is none, the result is an empty
                // dictionary, not null.
                var iterationStructureNode = context.TfsContext.StructureService.ListStructures(context.TfsProject.Uri.ToString()).FirstOrDefault(node => node.Name == IterationStructureNodeTree);
                if (iterationStructureNode != null)
                {
                    // Passing true asks for the node together with its child nodes.
                    var structureNodeDocument = context.TfsContext.StructureService.GetNodesXml(new string[] { iterationStructureNode.Uri }, true);
                    if (structureNodeDocument != null)
                    {
                        // "//Node" selects every Node element at any depth, so nested iterations
                        // are included.
                        foreach (XmlNode node in structureNodeDocument.SelectNodes("//Node"))
                        {
                            string id = node.GetAttributeValue("NodeID");
                            // A missing or unparsable date attribute becomes defaultDate, which is
                            // captured separately from defaultDateTime in LoadIterationData.
                            DateTime startDate = TryParseDateInvariant(node.GetAttributeValue("StartDate"), defaultDate);
                            DateTime finishDate = TryParseDateInvariant(node.GetAttributeValue("FinishDate"), defaultDate);
                            // Nodes without a NodeID are skipped. A repeated ID overwrites the
                            // earlier entry.
                            if (!String.IsNullOrEmpty(id))
                            {
                                iterationDates[id] = new IterationNodeData { FinishDate = finishDate, StartDate = startDate, Id = id };
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Returns null rather than a partial result, so dates gathered before the failure
                // are dropped.
                Logger<Tfs11IterationLoader>.Warn("", e);
                return null;
            }

            return iterationDates;
        }

        private DateTime TryParseDateInvariant(string toParse, DateTime defaultDate)
        {
            DateTime parsed;
            // Parses with invariant culture. AssumeLocal treats text without a time zone as local
            // time. Null or unparsable text yields defaultDate.
            if (toParse != null && DateTime.TryParse(toParse, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out parsed))
            {
                return parsed;
            }
            return defaultDate;
        }
    }
}
