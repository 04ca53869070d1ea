using System;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic.Cache
{

    /// <summary>
    /// Event args for WorkItemLinkChanged event. Contains CacheWorkItemLinkCollection.
    /// </summary>
    internal class CacheWorkItemLinkChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The underlying list change event that triggered this notification.
        /// </summary>
        internal CacheElementListChangedEventArgs<CacheWorkItemLink> InnerEvent { get; set; }
        /// <summary>
        /// The link collection in which the change occurred, so handlers can inspect its current
        /// state.
        /// </summary>
        internal CacheWorkItemLinkCollection Collection { get; set; }
    }
}
