using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Security
{
    /// <summary>
    /// The users of a connection: the selected one, whose credentials the driver connects with,
    /// and the others logged in beside.
    /// </summary>
    public class ConnectionInformationManager : IEnumerable<ConnectionInformation>
    {
        private readonly IList<ConnectionInformation> _connections;

        public ConnectionInformationManager(ConnectionInformation selected, params ConnectionInformation[] others)
        {
            PreCondition.AssertNotNull(selected, "selected");

            Selected = selected;
            _connections = new[] { selected }.Concat(others ?? new ConnectionInformation[0]).ToList();
        }

        public ConnectionInformation Selected { get; private set; }

        /// <summary>
        /// Tells whether a user with the given back-end id is among the connections.
        /// </summary>
        public bool Contains(string backEndId)
        {
            return _connections.Any(connection => connection.BackEndId != null && connection.BackEndId == backEndId);
        }

        public IEnumerator<ConnectionInformation> GetEnumerator()
        {
            return _connections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
