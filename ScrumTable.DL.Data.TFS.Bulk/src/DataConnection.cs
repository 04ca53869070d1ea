/*
 * Bulk driver connection. It accepts a moniker only if it parses as an absolute URI and passes it
 * back unchanged. Otherwise it throws InvalidOperationException with the moniker in the message.
 */
using System;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk
{
    public class DataConnection : DataConnectionBase
    {
        #region Construction and Destruction

        internal DataConnection(DataContext context)
            : base(context)
        {
        }

        #endregion

        protected override string ValidateMoniker(string moniker)
        {
            Uri uri;
            // Relative forms such as "server/project" fail here and end in the exception.
            if (Uri.TryCreate(moniker, UriKind.Absolute, out uri))
            {
                return moniker;
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.ExcInvalidMoniker, moniker));
            }
        }
    }
}
