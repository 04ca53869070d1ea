using ScrumTable.DL.Data.Generic.Cache;
using System;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// Event args for a changed work item attachment.
    /// </summary>
    internal class CacheWorkItemAttachmentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps the underlying attachment list change so handlers receive the original change
        /// details.
        /// </summary>
        internal CacheElementListChangedEventArgs<CacheAttachment> InnerEvent { get; set; }
    }
}
