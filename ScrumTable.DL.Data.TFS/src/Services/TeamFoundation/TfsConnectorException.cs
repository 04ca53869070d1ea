using System;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// Internal team foundation server related exception
    /// </summary>
    public class TfsConnectorException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TfsConnectorException" /> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        internal TfsConnectorException(String errorMessage) : base(errorMessage)
        {
        }
    }
}
