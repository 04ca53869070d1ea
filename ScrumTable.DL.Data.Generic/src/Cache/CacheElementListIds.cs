/*
 * Copies the back-end revision, and the back-end id where one was given, from saved copies of
 * elements onto the matching elements of this list, matched by unique id.
 */
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public partial class CacheElementList<T>
    {
        /// <summary>
        /// Takes the back-end ids and revisions the saved elements came back with.
        /// </summary>
        private void ImportIds(IEnumerable<CacheElementMergeInfo<T>> changes)
        {
            // Entries whose saved bucket holds no element carry no ids to take and are left out.
            foreach (CacheElementListEntryBucket<T> saved in changes.Select(change => change.Bucket).Where(bucket => bucket.Element != null))
            {
                CacheElementListEntryBucket<T> bucket = TryGetBucketByUniqueId(saved.Element.UniqueId);
                CacheElementBase element = (bucket == null) ? null : bucket.Element as CacheElementBase;
                // A saved element whose unique id no longer matches a bucket here, or whose bucket
                // holds no CacheElementBase, is skipped.
                if (element == null)
                {
                    continue;
                }
                element.Revision = saved.Element.Revision;
                if (saved.Element.HasId)
                {
                    element.AssignId(saved.Element.Id);
                }
            }
        }
    }
}
