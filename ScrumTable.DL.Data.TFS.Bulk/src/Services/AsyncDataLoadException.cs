/*
 * Wraps a failed asynchronous load, keeping the original exception as the inner exception under a
 * fixed resource message.
 */
using System;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class AsyncDataLoadException : Exception
    {
        internal AsyncDataLoadException(Exception e)
            : base(Resources.ExcAsyncLoaderProcFailed, e)
        {
        }
    }
}
