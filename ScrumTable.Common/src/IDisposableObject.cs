using System;

namespace ScrumTable.Common
{
    /// <summary>
    /// A disposable object that tells whether it has been disposed.
    /// </summary>
    public interface IDisposableObject : IDisposable
    {
        bool IsDisposed { get; }
    }
}
