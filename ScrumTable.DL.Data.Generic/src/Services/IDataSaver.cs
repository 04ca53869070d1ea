using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic.Services
{
    /// <summary>
    /// Writes the changes of the cache to a driver's data source and marks what each gave.
    /// </summary>
    public interface IDataSaver
    {
        /// <summary>
        /// Tells whether the saver works on a copy of the connection data, away from the cache.
        /// </summary>
        bool UseAsync { get; }

        void SyncChanges(GenericDataContextBase dataContext, CacheDataChanges changes);

        void SyncChangesAsync(AsyncDataContextInfo dataContext, CacheDataChanges changes);
    }
}
