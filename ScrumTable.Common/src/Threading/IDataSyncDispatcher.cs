using System;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// Runs actions on the thread that owns the data, waiting for them (Invoke) or not (BeginInvoke).
    /// </summary>
    public interface IDataSyncDispatcher
    {
        void BeginInvoke(Action action);

        void Invoke(Action action);
    }
}
