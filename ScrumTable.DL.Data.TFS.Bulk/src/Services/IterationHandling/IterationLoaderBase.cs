/*
 * Base for iteration loaders, which start loading iteration data and hand an Exception to a
 * callback. It holds the iteration schema plus helpers for iteration paths and the node tree.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
	internal abstract class IterationLoaderBase
	{
		internal const string IterationLoadPart =	"Iterations";

		protected const char IterationPathSeparator = '\\';
		protected readonly IterationSchema Schema;

		internal abstract void StartLoadIterationData(IDataImportMonitor importMonitor, WorkItemDataLoader workItemDataLoader, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback);

		internal IterationLoaderBase(IterationSchema schema)
		{
			PreCondition.AssertNotNull(schema, "schema");
			
			Schema = schema;
		}

		protected string GetIterationPathName(string iterationPath)
		{
			// Drops everything up to and including the first backslash, so "Proj\Sprint 1\Week 2"
			// gives "Sprint 1\Week 2". With no backslash, IndexOf is -1 and the whole path is
			// returned.
			return iterationPath.Substring(iterationPath.IndexOf(IterationPathSeparator) + 1);
		}

		protected void LoadIterationsRecursive(IList<Node> orderedIterations, IDictionary<string, Node> indexIterations, NodeCollection nodes)
		{
			foreach (Node iteration in nodes)
			{
				// The walk is depth-first and pre-order, adding each node before its children. A
				// path that is already indexed is skipped together with its subtree, so repeated
				// calls never add a node twice.
				if (false == indexIterations.ContainsKey(iteration.Path))
				{
					indexIterations[iteration.Path] = iteration;
					orderedIterations.Add(iteration);
					LoadIterationsRecursive(orderedIterations, indexIterations, iteration.ChildNodes);
				}
			}
		}
	}
}
