/*
 * Extension methods take a ReaderWriterLock's reader or writer lock and return an object whose
 * Dispose releases that same lock, so a using block holds the lock for exactly its body.
 */
using System;
using System.Threading;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// Takes a ReaderWriterLock for a using block: disposing the result releases it.
    /// </summary>
    public static class ReaderWriterLockUtil
    {
        public static IDisposable AcquireReaderLock(this ReaderWriterLock thisPtr)
        {
            // With Timeout.Infinite the call blocks until the lock is granted instead of failing
            // after a wait.
            thisPtr.AcquireReaderLock(Timeout.Infinite);
            return new Release(thisPtr.ReleaseReaderLock);
        }

        public static IDisposable AcquireWriterLock(this ReaderWriterLock thisPtr)
        {
            thisPtr.AcquireWriterLock(Timeout.Infinite);
            return new Release(thisPtr.ReleaseWriterLock);
        }

        private class Release : IDisposable
        {
            private readonly Action _release;

            internal Release(Action release)
            {
                _release = release;
            }

            /// <summary>
            /// Each Dispose releases once, so dispose each result exactly once.
            /// </summary>
            public void Dispose()
            {
                _release();
            }
        }
    }
}
