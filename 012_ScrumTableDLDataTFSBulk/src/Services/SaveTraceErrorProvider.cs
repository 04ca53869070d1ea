/*
 * Logs diagnostic detail when saving a cached element to a TFS work item fails. On construction it
 * snapshots the work item's revision and its current value for each field the cached element has
 * changed. DumpSaveErrorData then writes one line per changed field that exists on the work item,
 * showing the snapshot value, the new cached value and the invalid fields. It logs these lines
 * with both revisions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class SaveTraceErrorProvider
    {
        private readonly CacheElementBase _changedElement;
        private readonly WorkItem _wiToTrace;
        private readonly SaveTraceEntry _traceEntry;

        #region Constructors

        internal SaveTraceErrorProvider(WorkItem wiToTrace, CacheElementBase changedElement)
        {
            PreCondition.AssertNotNull(wiToTrace, "wiToTrace");
            PreCondition.AssertNotNull(changedElement, "changedElement");

            _traceEntry = new SaveTraceEntry(wiToTrace, changedElement);
            _wiToTrace = wiToTrace;
            _changedElement = changedElement;
        }

        #endregion

        #region Methods

        internal void DumpSaveErrorData(ICollection<Field> invalidFields)
        {
            StringBuilder changedValues = new StringBuilder();

            foreach (ICacheTrackedDictionaryBucket changedValueBucket in _changedElement.ChangedValues)
            {
                // Changed values with no matching work item field are left out. An example line is
                // "\nState:\t\tActive\t\t=> Done", followed by the invalid-field text, which is
                // appended to every line.
                if (_wiToTrace.Fields.Contains(changedValueBucket.Name))
                    changedValues.AppendFormat("\n{0}:\t\t{1}\t\t=> {2}{3}", changedValueBucket.Name, _traceEntry.Values.TryGetValue(changedValueBucket.Name), DumpSaveErrorValue(changedValueBucket), GetDumpErrorFields(invalidFields));
            }

            Logger<DataSaveProcess>.InfoFormat(Resources.LogDataSvMngrDumpError, _wiToTrace.Id, _traceEntry.Revision, _changedElement.Revision, changedValues.ToString());
        }

        private string DumpSaveErrorValue(ICacheTrackedDictionaryBucket changedValueBucket)
        {
            return GetDumpErrorValue(changedValueBucket);
        }

        private string GetDumpErrorValue(ICacheTrackedDictionaryBucket changedValueBucket)
        {
            // A null cached value prints as "[null]" instead of an empty column.
            return (changedValueBucket.Value ?? "[null]").ToString();
        }

        private string GetDumpErrorFields(ICollection<Field> invalidFields)
        {
            // An empty collection adds nothing; otherwise the names are joined with "; ", for
            // example "\nInvalid fields:\t\tState; Reason".
            return invalidFields.Count > 0
                ? string.Format("\nInvalid fields:\t\t{0}", invalidFields.Join(f => f.Name, () => "; "))
                : string.Empty;
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// The snapshot is taken when the provider is constructed, so the logged revision and
        /// before-values are those the work item held at that moment, not after later edits.
        /// </summary>
        private class SaveTraceEntry
        {
            #region Properties

            internal Int32 Revision { get; private set; }
            internal IDictionary<String, Object> Values { get; private set; }

            #endregion

            #region Constructors

            internal SaveTraceEntry(WorkItem toTrace, CacheElementBase changedElement)
            {
                Values = new Dictionary<String, Object>();

                Revision = toTrace.Revision;
                InitializeValues(toTrace, changedElement);
            }

            private void InitializeValues(WorkItem toTrace, CacheElementBase changedElement)
            {
                foreach (var valueBucket in changedElement.ChangedValues)
                {
                    // Adds one entry per changed field name, read with null as the fallback value.
                    Values[valueBucket.Name] = toTrace.TryGetValue<Object>(valueBucket.Name, null);
                }
            }

            #endregion
        }

        #endregion
    }
}
