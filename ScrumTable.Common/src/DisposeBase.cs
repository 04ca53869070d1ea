using System;
using ScrumTable.Common.Properties;

namespace ScrumTable.Common
{
    /// <summary>
    /// Base class of the disposable objects: Dispose releases the managed resources once.
    /// </summary>
    public abstract class DisposeBase : IDisposableObject
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            ReleaseManagedResources();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the managed resources; called once by Dispose.
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
        }

        protected void EnsureNotDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name, Resources.ExcDispBaseDisposed);
            }
        }
    }
}
