/*
 * Runs each action synchronously on the calling thread, for BeginInvoke as well as Invoke; an
 * exception from the action is logged as an error and is not rethrown.
 */
using System;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Properties;

namespace ScrumTable.Common.Threading
{
    public class SyncDataDispatcher : IDataSyncDispatcher
    {
        #region IDataSyncDispatcher Members

        /// <summary>
        /// Despite its name, this returns only after the action has finished.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception catched) { Logger<SyncDataDispatcher>.Error(Resources.ExcSyncDispError, catched); }
        }
        
        public void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception catched) { Logger<SyncDataDispatcher>.Error(Resources.ExcSyncDispError, catched); }
        }

        #endregion
    }
}
