using System;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A former revision of a work item in the back end.
    /// </summary>
    public class CacheWorkItemRevision
    {
        public CacheWorkItemRevision(int revision, DateTime changedDate)
        {
            Revision = revision;
            ChangedDate = changedDate;
        }

        public int Revision { get; private set; }

        public DateTime ChangedDate { get; private set; }
    }
}
