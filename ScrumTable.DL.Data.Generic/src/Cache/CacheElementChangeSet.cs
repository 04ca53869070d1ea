namespace ScrumTable.DL.Data.Generic.Cache
{
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary that holds a collection of cache elements.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TElem">The type of the elem.</typeparam>
    public class CacheElementChangeSet<TKey, TElem> : Dictionary<TKey, CacheElementListEntryBucket<TElem>>
        where TElem : class, ICacheElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CacheElementChangeSet{TKey,TElem}"/> class.
        /// </summary>
        internal CacheElementChangeSet()
        {
        }
    }
}
