// Stand-in for the Team Foundation Server client library (Microsoft.TeamFoundation.Client; no
// package serves it). A collection URI names a server kept in memory by TfsServer; a connection
// authenticates when that server knows the credentials' account and hands out its services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsConnection : IDisposable
    {
        private readonly ICredentials _credentials;

        protected TfsConnection(Uri uri, ICredentials credentials)
        {
            Uri = uri;
            _credentials = credentials;
            // Any URI yields a server, empty if new, so a wrong address shows up only as a failed
            // sign-in rather than as an unreachable server.
            Server = TfsServer.Get(uri);
        }

        public Uri Uri { get; private set; }

        public bool HasAuthenticated { get; private set; }

        internal TfsServer Server { get; private set; }

        public TfsConfigurationServer ConfigurationServer { get; private set; }

        public void EnsureAuthenticated()
        {
            if (HasAuthenticated) return;
            NetworkCredential credential = _credentials == null ? null : _credentials.GetCredential(Uri, "Basic");
            TeamFoundationIdentity identity = credential == null ? null : Server.FindAccount(credential.UserName, credential.Password);
            if (identity == null)
            {
                throw new TeamFoundationServerUnauthorizedException("TF30063: You are not authorized to access " + Uri + ".");
            }
            ConfigurationServer = new TfsConfigurationServer(identity);
            HasAuthenticated = true;
        }

        public object GetService(Type serviceType)
        {
            return Server.GetService(serviceType, this);
        }

        public void Dispose()
        {
            HasAuthenticated = false;
        }
    }

    public class TfsTeamProjectCollection : TfsConnection
    {
        public TfsTeamProjectCollection(Uri uri, ICredentials credentials) : base(uri, credentials) { }
    }

    public class TfsConfigurationServer
    {
        internal TfsConfigurationServer(TeamFoundationIdentity authorizedIdentity)
        {
            AuthorizedIdentity = authorizedIdentity;
        }

        public TeamFoundationIdentity AuthorizedIdentity { get; private set; }
    }

    public class TeamFoundationTeam
    {
        private readonly IList<TeamFoundationIdentity> _members;

        public TeamFoundationTeam(TeamFoundationIdentity identity, string projectUri, IList<TeamFoundationIdentity> members)
        {
            Identity = identity;
            ProjectUri = projectUri;
            _members = members;
        }

        public string Name { get { return Identity.DisplayName; } }

        public TeamFoundationIdentity Identity { get; private set; }

        internal string ProjectUri { get; private set; }

        /// <summary>
        /// Both arguments are ignored and the members given at creation come back; the client
        /// library reads them from the server and expands nested groups for
        /// MembershipQuery.Expanded.
        /// </summary>
        public TeamFoundationIdentity[] GetMembers(TfsConnection connection, MembershipQuery queryMembership)
        {
            return _members.ToArray();
        }
    }

    public class TfsTeamService
    {
        private readonly TfsServer _server;

        internal TfsTeamService(TfsServer server) { _server = server; }

        public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
        {
            return _server.Teams.Where(team => team.ProjectUri == projectUri).ToList();
        }
    }
}

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerUnauthorizedException : Exception
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message) { }
    }
}
