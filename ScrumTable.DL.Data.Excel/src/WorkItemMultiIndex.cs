/*
 * Keeps work item entries in insertion order plus, for each index field name, a map from field
 * value to entry, so entries can be found by back-end id or id. Set registers each pair from an
 * entry's IndexFieldValues. A later entry with an equal value replaces the earlier one in lookups,
 * yet both remain enumerated. Lookups yield null for a null key, an unindexed field or an absent
 * value.
 */
namespace ScrumTable.DL.Data.Excel {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ScrumTable.Common;

    /// <summary>
    /// The work items of a workbook, found by their back-end id (the reference) and by their id.
    /// </summary>
    internal class WorkItemMultiIndex : IEnumerable<WorkItemMultiIndexEntry> {
        private readonly IList<WorkItemMultiIndexEntry> _entries = new List<WorkItemMultiIndexEntry>();
        /// <summary>
        /// Outer key is the field name that the lookup methods pass in.
        /// </summary>
        private readonly IDictionary<String, IDictionary<Object, WorkItemMultiIndexEntry>> _indices = new Dictionary<String, IDictionary<Object, WorkItemMultiIndexEntry>>();

        internal void Set(WorkItemMultiIndexEntry entry) {
            PreCondition.AssertNotNull(entry, "entry");
            _entries.Add(entry);
            foreach (var field in entry.IndexFieldValues) {
                if (!_indices.ContainsKey(field.Left)) {
                    _indices[field.Left] = new Dictionary<Object, WorkItemMultiIndexEntry>();
                }
                // Overwrites rather than throws on a duplicate value.
                _indices[field.Left][field.Right] = entry;
            }
        }

        internal Boolean ContainsBackEndId(String backEndId) {
            return this.TryGet("BackEndId", backEndId) != null;
        }

        internal WorkItemMultiIndexEntry GetByBackEndId(String backEndId) {
            return this.TryGet("BackEndId", backEndId);
        }

        internal Boolean ContainsId(Int32 id) {
            return this.TryGet("Id", id) != null;
        }

        internal WorkItemMultiIndexEntry GetById(Int32 id) {
            return this.TryGet("Id", id);
        }

        public IEnumerator<WorkItemMultiIndexEntry> GetEnumerator() {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        private WorkItemMultiIndexEntry TryGet(String field, Object key) {
            IDictionary<Object, WorkItemMultiIndexEntry> index;
            WorkItemMultiIndexEntry entry;
            // Id keys arrive as boxed Int32, so they match only stored values of type Int32.
            return (key != null && _indices.TryGetValue(field, out index) && index.TryGetValue(key, out entry)) ? entry : null;
        }
    }
}
