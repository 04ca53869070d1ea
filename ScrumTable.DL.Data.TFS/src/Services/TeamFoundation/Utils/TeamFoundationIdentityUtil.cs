using System;
using Microsoft.TeamFoundation.Framework.Client;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation.Utils
{
    /// <summary>
    /// Utility methods for <see cref="TeamFoundationIdentity"/> class.
    /// </summary>
    public static class TeamFoundationIdentityUtil
    {
        /// <summary>
        /// Gets the unique identifier of a given TFS user.
        /// </summary>
        /// <param name="tfsIdentity">TFS user identity object.</param>
        /// <returns>string with unique identifier of given user.</returns>
        public static string GetUniqueId(this TeamFoundationIdentity tfsIdentity)
        {
            PreCondition.AssertNotNull(tfsIdentity, "tfsIdentity");

            Guid userGuid = tfsIdentity.TeamFoundationId;

            // The "D" format gives 32 hex digits in 8-4-4-4-12 groups separated by hyphens,
            // without braces.
            return userGuid.ToString("D");
        }
    }
}
