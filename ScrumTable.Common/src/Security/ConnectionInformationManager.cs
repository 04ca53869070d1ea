using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Properties;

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
        /// Makes the user with the given back-end id the selected one.
        /// </summary>
        public void Select(string backEndId)
        {
            ConnectionInformation connection = _connections.FirstOrDefault(c => c.BackEndId != null && c.BackEndId == backEndId);
            if (connection == null)
            {
                throw new ArgumentException(Resources.ExcConInfoMgrUniqueIdUnavailable, "backEndId");
            }
            Selected = connection;
        }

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
