namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.Common.Logging;

    /// <summary>
    ///   Provides commonly used functionality for TFS' WorkItemStore.
    /// </summary>
    public static class TfsWorkItemStore
    {
        #region Public methods

        /// <summary>
        ///   Queries the TFS backend system with the given query
        ///   and returns the work items.
        /// </summary>
        /// <param name="input">
        /// From which the query should be performed.
        /// </param>
        /// <param name="query">
        /// The WIQL query to run.
        /// </param>
        /// <param name="parameters">
        /// The parameters to pass within the query - pass a dictionary.
        /// </param>
        /// <returns>
        /// A unmodified list of the server response.
        /// </returns>
        /// <exception cref="WebException">
        /// If WorkItemStore could not be connected.
        /// Message: A problem was encountered while processing a batch request.
        /// InnerException: Thrown because authentication failed.
        /// </exception>
        public static IList<WorkItem> QueryWorkItems(this WorkItemStore input, string query, IDictionary parameters)
        {
            PreCondition.AssertNotNull(input, "input");

            if (!string.IsNullOrEmpty(query))
            {
                // Parameters are substituted by the server for @-names in the WIQL text; an empty
                // query never reaches the server.
                var core = input.Query(query, parameters);
                return core.Convert(wi => (WorkItem)wi);
            }

            return new List<WorkItem>(0);
        }

        /// <summary>
        ///   Queries the TFS backend system with the given query
        ///   and returns the work items as a dictionary.
        /// </summary>
        /// <param name="input">
        /// From which the query should be performed.
        /// </param>
        /// <param name="query">
        /// The WIQL query to run.
        /// </param>
        /// <param name="parameters">
        /// The parameters to pass within the query - pass a dictionary.
        /// </param>
        /// <returns>
        /// A unmodified dictionary of the server response.
        /// </returns>
        /// <exception cref="WebException">
        /// If WorkItemStore could not be connected.
        /// Message: A problem was encountered while processing a batch request.
        /// InnerException: Thrown because authentication failed.
        /// </exception>
        public static IDictionary<int, WorkItem> QueryWorkItemsAndIndex(this WorkItemStore input, WiqlQueryBuilder query, IDictionary parameters)
        {
            PreCondition.AssertNotNull(input, "input");

            if (query != null)
            {
                string queryString = query.ToString();
                if (!string.IsNullOrEmpty(queryString))
                {
                    var core = input.Query(queryString, parameters);
                    // Keys are work item ids; a duplicate id in the result would throw when
                    // building the dictionary.
                    return core.Convert(wi => new KeyValuePair<int, WorkItem>(((WorkItem)wi).Id, (WorkItem)wi));
                }
            }

            return new Dictionary<int, WorkItem>(0);
        }

        /// <summary>
        /// The try save.
        /// </summary>
        /// <param name="input">
        /// From which the save should be performed.
        /// </param>
        /// <param name="workItems">
        /// The work items.
        /// </param>
        /// <param name="onError">
        /// The callback, if saving fails.
        /// </param>
        /// <exception cref="WebException">
        /// If WorkItemStore could not be connected.
        /// Message: A problem was encountered while processing a batch request.
        /// InnerException: Thrown because authentication failed.
        /// </exception>
        /// <exception cref="DescriptiveArgumentValidationException">
        /// If WorkItem could not be saved.
        /// Message: Work item is not defined.
        /// </exception>
        public static void TrySave(this WorkItemStore input, IEnumerable<WorkItem> workItems, Action<Exception, WorkItem, ICollection<Field>> onError)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(workItems, "workItems");
            PreCondition.AssertNotNull(onError, "onError");

            // If any item fails validation, nothing is saved and every item is reported through
            // onError.
            WorkItem[] saveList = ValidateWorkItems(workItems, onError);

            if (saveList.Length > 0)
            {
                // MergeLinks merges link changes with those made on the server since the items
                // were loaded.
                BatchSaveError[] failedItems = input.BatchSave(saveList, SaveFlags.MergeLinks);
                if (failedItems != null && failedItems.Length > 0)
                {
                    foreach (BatchSaveError batchSaveError in failedItems)
                    {
                        Logger<Logger>.Info(
                            string.Format(Properties.Resources.ExcTfsWiStoreSaveFailed, batchSaveError.WorkItem, batchSaveError.WorkItem.Id), 
                            batchSaveError.Exception);

                        // Each failed item is revalidated so the callback receives the fields that
                        // are invalid now; the list may be empty if the failure was not a field
                        // error.
                        onError(batchSaveError.Exception, batchSaveError.WorkItem, batchSaveError.WorkItem.Validate().Convert<Field>());
                    }
                }
            }
        }

        #endregion

        #region Hidden methods

        /// <summary>
        /// Validates a list of work items and processes work items  if validation fails.
        /// </summary>
        /// <param name="workItems">
        /// The work item list to save.
        /// </param>
        /// <param name="onError">
        /// The callback, if any processes re server validation fails.
        /// </param>
        /// <returns>
        /// The validated values 
        /// or an empty array if any of the values is invalid.
        /// </returns>
        private static WorkItem[] ValidateWorkItems(IEnumerable<WorkItem> workItems, Action<Exception, WorkItem, ICollection<Field>> onError)
        {
            // Validating item one by one prevents large server requests containing only one error.
            IList<WorkItem> toSave = workItems.ToList();
            // The count before removal tells afterwards whether any item was dropped.
            int oldCount = toSave.Count;
            // The original sequence is enumerated while the copy is modified, so removing items
            // does not break the loop.
            foreach (WorkItem workItem in workItems)
            {
                ICollection<Field> invalidFields = workItem.Validate().Convert<Field>();
                if (invalidFields.Count > 0)
                {
                    onError(null, workItem, invalidFields);
                    toSave.Remove(workItem);
                }
            }

            // Check again - indicating validation error
            if (toSave.Count != oldCount)
            {
                // Valid items are also reported with an empty field list, because the batch is
                // dropped as a whole and they are not saved either.
                foreach (WorkItem item in toSave)
                {
                    // re-iterate on work items
                    // no validation error - skipped probably from earlier callback
                    // notify that these callbacks are now invalid.
                    onError(null, item, new Field[] { });
                }

                return new WorkItem[0];
            }

            // A fresh array is built from the source sequence, so it must be enumerable more than
            // once.
            return workItems.ToArray();
        }
        #endregion
    }
}
