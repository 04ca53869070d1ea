/*
 * Connection for the bulk data context, accepting only monikers that are absolute URIs.
 */
using System;

using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.Generic;

namespace ScrumTable.DL.Data.TFS.Bulk
{
    public class DataConnection : DataConnectionBase
    {
        internal DataConnection(DataContext context) : base(context)
        {
        }

        #region Methods

        /// <summary>
        /// Returns the moniker unchanged when it parses as an absolute URI with a scheme; relative
        /// or malformed text throws InvalidOperationException.
        /// </summary>
        protected override string ValidateMoniker(string moniker)
        {
            Uri result;

            if (Uri.TryCreate(moniker, UriKind.Absolute, out result))
                return moniker;

            throw new InvalidOperationException(string.Format(Resources.ExcInvalidMoniker, moniker));
        }

        #endregion
    }
}
