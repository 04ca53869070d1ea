/*
 * Thread-safe decorator over a DelegateHandlerCollection that forwards every call under a
 * ReaderWriterLock. Queries and firing take the reader lock, so several threads can fire at once.
 * Add, Remove and disposal take the writer lock and wait for any running fire to finish.
 */
using System;
using System.Threading;
using ScrumTable.Common.Threading;

namespace ScrumTable.Common.EventHandling
{
    public class SyncDelegateHandlerCollection<T> : DisposeBase, IDelegateHandlerCollection<T> where T : class
    {
        private readonly ReaderWriterLock _lock = new ReaderWriterLock();
        private readonly IDelegateHandlerCollection<T> _toSync;

        public SyncDelegateHandlerCollection() : this(new DelegateHandlerCollection<T>())
        {
        }

        /// <summary>
        /// Private, so the wrapped collection is always one this class created itself and no
        /// outside reference can bypass the lock.
        /// </summary>
        private SyncDelegateHandlerCollection(IDelegateHandlerCollection<T> toSync)
        {
            _toSync = toSync;
        }

        #region IDelegateHandlerCollection<T> Members

        public bool HasEvents(string key)
        {
            bool hasEvents;

            using (_lock.AcquireReaderLock())
            {
                hasEvents = _toSync.HasEvents(key);
            }

            return hasEvents;
        }

        public void Add(string key, T toAdd)
        {
            using (_lock.AcquireWriterLock())
            {
                _toSync.Add(key, toAdd);
            }
        }

        public bool Remove(string key, T toRemove)
        {
            bool removeResult;
            using (_lock.AcquireWriterLock())
            {
                removeResult = _toSync.Remove(key, toRemove);
            }
            return removeResult;
        }

        public bool TryFire(string key, object sender, EventArgs args)
        {
            bool result;
            // Handlers run while the reader lock is held, so an Add or Remove on another thread
            // waits until they return.
            using (_lock.AcquireReaderLock())
            {
                result = _toSync.TryFire(key, sender, args);
            }
            return result;
        }

        public void Fire(string key, object sender, EventArgs args)
        {
            using (_lock.AcquireReaderLock())
            {
                _toSync.Fire(key, sender, args);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // The writer lock makes disposal wait for any fire in progress before the wrapped
            // collection is disposed.
            using (_lock.AcquireWriterLock())
            {
                _toSync.Dispose();
            }
        }

        #endregion
    }
}
