/*
 * Takes a snapshot of a work item's revision and of its values for every field the cache element
 * changed. A failed save can then log each old value next to its new value. The "before" values
 * are whatever the work item held when the provider was created. DumpSaveErrorData writes one line
 * per changed field that exists on the work item, with the captured value, the cached new value
 * and the invalid field names. It logs that text with the work item id and both revisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    class SaveTraceErrorProvider
    {
        /// <summary>
        /// The snapshot taken in the constructor: the work item revision and a value per changed
        /// field name.
        /// </summary>
        class SaveTraceEntry
        {
            internal Int32 Revision { get; private set; }

            internal IDictionary<String, Object> Values { get; private set; }

            internal SaveTraceEntry(WorkItem toTrace, CacheElementBase changedElement)
            {
                Values = new Dictionary<string, object>();

                Revision = toTrace.Revision;
                InitializeValues(toTrace, changedElement);
            }

            private void InitializeValues(WorkItem toTrace, CacheElementBase changedElement)
            {
                foreach (ICacheTrackedDictionaryBucket bucket in changedElement.ChangedValues)
                {
                    // null is passed as the fallback, so a changed name that the work item cannot
                    // supply is recorded as null.
                    Values[bucket.Name] = toTrace.TryGetValue<object>(bucket.Name, null);
                }
            }
        }

        private readonly SaveTraceEntry _traceEntry;
        private readonly WorkItem _wiToTrace;
        private readonly CacheElementBase _changedElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveTraceErrorProvider"/> class.
        /// </summary>
        internal SaveTraceErrorProvider(WorkItem wiToTrace, CacheElementBase changedElement)
        {
            PreCondition.AssertNotNull(wiToTrace, "wiToTrace");
            PreCondition.AssertNotNull(changedElement, "changedElement");

            _traceEntry = new SaveTraceEntry(wiToTrace, changedElement);
            _wiToTrace = wiToTrace;
            _changedElement = changedElement;
        }

        internal void DumpSaveErrorData(ICollection<Field> invalidFields)
        {
            StringBuilder dumpData = new StringBuilder();
            foreach (ICacheTrackedDictionaryBucket changedValueBucket in _changedElement.ChangedValues)
            {
                // Changed values that name no field of the work item are left out of the dump.
                if (_wiToTrace.Fields.Contains(changedValueBucket.Name))
                {
                    // Example line: "\nState:\t\tActive\t\t=> Closed". The invalid field list is
                    // appended to every such line, not once at the end.
                    dumpData.AppendFormat("\n{0}:\t\t{1}\t\t=> {2}{3}", changedValueBucket.Name, _traceEntry.Values.TryGetValue(changedValueBucket.Name), DumpSaveErrorValue(changedValueBucket), GetDumpErrorFields(invalidFields));
                }
            }
            // Logged at Info under the DataSaveProcess logger, with the work item id, the revision
            // captured at construction and the cache element's revision.
            Logger<DataSaveProcess>.InfoFormat(Resources.LogDataSvMngrDumpError, _wiToTrace.Id, _traceEntry.Revision, _changedElement.Revision, dumpData.ToString());
        }

        private string DumpSaveErrorValue(ICacheTrackedDictionaryBucket changedValueBucket)
        {
            return GetDumpErrorValue(changedValueBucket);
        }

        private string GetDumpErrorValue(ICacheTrackedDictionaryBucket changedValueBucket)
        {
            // A null cached value is shown as "[null]".
            return ((Object)changedValueBucket.Value ?? "[null]").ToString();
        }

        private string GetDumpErrorFields(ICollection<Field> invalidFields)
        {
            // An empty collection adds nothing. Otherwise the names are joined with "; ", for
            // example "Title; State".
            if (invalidFields.Count > 0)
            {
                return string.Format("\nInvalid fields:\t\t{0}", invalidFields.Join(f => f.Name, () => "; "));
            }
            return string.Empty;
        }
    }
}
