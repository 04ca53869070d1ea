using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Properties;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// An access to the loaded data: the connection, and the project the given chain starts with
    /// (the current project where no chain is given).
    /// </summary>
    internal class DataAccessSection : DisposeBase
    {
        internal DataAccessSection(GenericDataContextBase context, ValueChain<string> parentChain)
        {
            PreCondition.AssertNotNull(context, "context");

            Connection = context.ConnectionInternal;
            if (Connection == null || Connection.DataCache == null)
            {
                throw new InvalidOperationException(Resources.ExcDaoBaseNoConnectionAvailable);
            }
            CurrentProject = ValueChain<string>.IsNullOrEmpty(parentChain)
                ? Connection.DataCache.CurrentProject
                : Connection.DataCache.Projects.TryGetById(parentChain.Bottom);
        }

        internal DataConnectionBase Connection { get; private set; }

        internal CacheProject CurrentProject { get; private set; }
    }
}
