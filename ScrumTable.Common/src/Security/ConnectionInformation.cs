using System.Net;

namespace ScrumTable.Common.Security
{
    /// <summary>
    /// The credentials one user connects to a data source with, and the id the back end knows the
    /// user by once connected.
    /// </summary>
    public class ConnectionInformation
    {
        public ConnectionInformation(string userName, string password)
        {
            PreCondition.AssertNotNull(userName, "userName");

            OriginalUserName = userName;
            NetworkCredentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// The user name as it was entered.
        /// </summary>
        public string OriginalUserName { get; private set; }

        public NetworkCredential NetworkCredentials { get; private set; }

        /// <summary>
        /// The id of the user in the back end; set by the driver on connecting.
        /// </summary>
        public string BackEndId { get; set; }
    }
}
