/*
 * Holds one work item row while the Excel data is being loaded: its key, reference id, source row,
 * type, collected links and, later, the built work item. Entries are looked up by both ids.
 */
namespace ScrumTable.DL.Data.Excel {

    using System;
    using System.Collections.Generic;
    using System.Data;
    using DL.Data.Generic.Cache;
    using ScrumTable.Common.Collections;
    
    internal class WorkItemMultiIndexEntry : IMultiIndexValue {

        internal String BackEndId { get; set; }
        internal Int32 Id { get; set; }

        internal DataRow Data { get; set; }
        internal CacheWorkItemType Type { get; set; }
        internal CacheWorkItem WorkItem { get; set; }

        internal IList<CacheWorkItemLink> ParentLinks { get; private set; }
        internal IList<CacheWorkItemLink> ChildLinks { get; private set; }

        internal WorkItemMultiIndexEntry() {
            this.ParentLinks = new List<CacheWorkItemLink>();
            this.ChildLinks = new List<CacheWorkItemLink>();
        }

        /// <summary>
        /// Exposes BackEndId and Id as the two index keys, so both must be set before the entry is
        /// stored.
        /// </summary>
        public IEnumerable<Pair<String, Object>> IndexFieldValues { 
            get {
                return new[] {
                    new Pair<String, Object>("BackEndId", this.BackEndId),
                    new Pair<String, Object>("Id", this.Id)
                };
            }
        }
    }

}
