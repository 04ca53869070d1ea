/*
 * Builds the base for iteration loaders: it keeps the iteration schema and declares the
 * asynchronous load entry point. It also offers two helpers. One cuts the team project prefix off
 * an iteration path. The other flattens the iteration node tree depth first into an ordered list
 * plus an index keyed by path.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    internal abstract class IterationLoaderBase
    {
        internal const string IterationLoadPart = "Iterations";
        protected const char IterationPathSeparator = '\\';
        protected readonly IterationSchema Schema;

        internal abstract void StartLoadIterationData(IDataImportMonitor importMonitor, WorkItemDataLoader workItemDataLoader, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback);

        internal IterationLoaderBase(IterationSchema schema)
        {
            PreCondition.AssertNotNull(schema, "schema");

            Schema = schema;
        }

        /// <summary>
        /// Returns the text after the first separator, so "Proj\Sprint 1\Week 2" gives "Sprint
        /// 1\Week 2"; with no separator IndexOf gives -1, the start becomes 0 and the whole path is
        /// returned.
        /// </summary>
        protected string GetIterationPathName(string iterationPath)
        {
            // cut away team project prefix
            return iterationPath.Substring(iterationPath.IndexOf(IterationPathSeparator) + 1);
        }

        /// <summary>
        /// Pre-order walk: each node is appended before its children, so parents precede their
        /// children; a node whose path is already indexed is skipped together with its whole
        /// subtree.
        /// </summary>
        protected void LoadIterationsRecursive(IList<Node> orderedIterations, IDictionary<string, Node> indexIterations, NodeCollection nodes)
        {
            foreach (Node node in nodes)
            {
                if (indexIterations.ContainsKey(node.Path) == false)
                {
                    indexIterations[node.Path] = node;
                    orderedIterations.Add(node);

                    LoadIterationsRecursive(orderedIterations, indexIterations, node.ChildNodes);
                }
            }
        }
    }
}
