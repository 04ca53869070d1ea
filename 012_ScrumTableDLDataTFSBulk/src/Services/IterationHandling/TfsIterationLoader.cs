/*
 * Builds cache iterations from the TFS project's iteration tree and takes start and end dates from
 * matching iteration work items. StartLoadIterationData queries the work item tokens, fetches each
 * work item asynchronously and collects the results by name in a dictionary shared with the
 * completion callback. When loading ends, ProcessIterationLoadCallback either passes on the error
 * or flattens the tree and creates one cache element per node. The caller's callback then receives
 * null on success or the exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
    internal class TfsIterationLoader : IterationLoaderBase
    {
        #region class TfsIterationLoader

        /// <summary>
        /// Attribute key under which each cache iteration stores the id of its matched work item,
        /// or -1 when no work item matched.
        /// </summary>
        internal const string IterationWorkItemIdKey = "IterationWorkItemId";

        #endregion

        internal TfsIterationLoader(IterationSchema schema) : base(schema) { }

        internal override void StartLoadIterationData(IDataImportMonitor importMonitor, WorkItemDataLoader workItemDataLoader, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback)
        {
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(workItemDataLoader, "workItemDataLoader");
            PreCondition.AssertNotNull(context, "context");
            PreCondition.AssertNotNull(callback, "callback");

            // Filled by the per-token step and read by the completion callback; the keys are
            // iteration names, which are later compared with node paths.
            IDictionary<string, WorkItem> loadedItems = new Dictionary<string, WorkItem>();

            // download work item properties
            AsyncDataLoader<WorkItemDataLoadToken<WorkItem>> asyncLoader;
            // The completion lambda casts the result to DataResult<object> to read its Error, then
            // hands over to ProcessIterationLoadCallback with the shared dictionary.
            asyncLoader = new AsyncDataLoader<WorkItemDataLoadToken<WorkItem>>(this, importMonitor, IterationLoadPart, result => ProcessIterationLoadCallback(importMonitor, context, callback, ((DataResult<object>)result).Error, loadedItems));

            IDictionary<int, WorkItemDataLoadToken<WorkItem>> tokens = workItemDataLoader.QueryWorkItemTokens<WorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.IterationSchema.SchemaMappedName);
            asyncLoader.LoadAsync(tokens.Values,
                t => t.Result = context.TfsContext.WorkItems.GetWorkItem(t.Reference),
                t =>
                {
                    // Tokens without a fetched work item or with an empty name are dropped; a
                    // later item with the same name replaces the earlier one.
                    if (t.Result != null)
                    {
                        // extract name
                        string name = t.Result.TryGetValue(context.CacheContext.Schema.IterationSchema.Name, string.Empty);
                        if (string.IsNullOrEmpty(name) == false)
                        {
                            // schedule merging step
                            loadedItems[name] = t.Result;
                        }
                    }
                });
        }

        /// <summary>
        /// An error from the load goes straight to the callback, while an exception thrown while
        /// building the cache first ends the sub progress with that exception.
        /// </summary>
        private void ProcessIterationLoadCallback(IDataImportMonitor importMonitor, InitialDataCacheLoader.DataLoadContext context, Action<Exception> callback, Exception error, IDictionary<string, WorkItem> loadedItems)
        {
            if (error == null)
            {
                try
                {
                    LoadIterationData(context, loadedItems);

                    callback(null);
                }
                catch (Exception ex)
                {
                    importMonitor.EndSubProgress(IterationLoadPart, ex);

                    callback(ex);
                }
            }
            else
            {
                callback(error);
            }
        }

        private void LoadIterationData(InitialDataCacheLoader.DataLoadContext context, IDictionary<string, WorkItem> loadedItems)
        {
            // ensure iterations are ordered in path creation order
            List<Node> orderedIterations = new List<Node>();
            // The new dictionary only serves to skip duplicate paths during the walk and is
            // discarded afterwards.
            LoadIterationsRecursive(orderedIterations, new Dictionary<string, Node>(), context.TfsProject.IterationRootNodes);

            // Counts 0, 1, 2 in tree order, so the first root iteration gets 0, its first child
            // gets 1, and so on.
            double iterationIndex = 0;
            foreach (Node iteration in orderedIterations)
            {
                // Looks up by full path; with no match, item stays null, both dates fall back to
                // DateTime.Now and the stored work item id becomes -1.
                WorkItem item = (loadedItems.ContainsKey(iteration.Path) ? loadedItems[iteration.Path] : null);
                string name = GetIterationPathName(iteration.Path);

                // create cache element
                CacheIteration element = context.CacheContext.ElementFactory.CreateIteration(ObjectUtil.ConvertToString(iteration.Id), iteration.Id, iterationIndex, name, iteration.Path, 
                    item != null ? item.TryGetValue<DateTime>(context.CacheContext.Schema.IterationSchema.StartTime, DateTime.Now) : DateTime.Now,
                    item != null ? item.TryGetValue<DateTime>(context.CacheContext.Schema.IterationSchema.EndTime, DateTime.Now) : DateTime.Now);

                // store association between iteration and work item id
                element.Attributes[IterationWorkItemIdKey] = (item != null ? item.Id : -1);

                // add to cache context
                context.LoadedIterations.Add(element);
                iterationIndex++;
            }
        }
    }
}
