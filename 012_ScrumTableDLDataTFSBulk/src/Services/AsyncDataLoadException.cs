/*
 * Wraps a failure from an asynchronous load step, keeping the original exception as InnerException
 * under a resource message.
 */
using System;

using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class AsyncDataLoadException : Exception
    {
        #region Constructors

        internal AsyncDataLoadException(Exception e)
            : base(Resources.ExcAsyncLoaderProcFailed, e)
        { }

        #endregion
    }
}
