// Stand-in for a Team Foundation Server: the projects, work items, identities, teams and service
// registrations of one collection URI, kept in memory. The client classes of this folder reach
// it through TfsTeamProjectCollection; a caller fills it through Get(uri) and its Add methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation
{
    public class TfsServer
    {
        private static readonly IDictionary<string, TfsServer> Servers = new Dictionary<string, TfsServer>(StringComparer.OrdinalIgnoreCase);

        private readonly IDictionary<TeamFoundationIdentity, string> _passwords = new Dictionary<TeamFoundationIdentity, string>();
        private int _lastNodeId;

        private TfsServer(Uri uri)
        {
            Uri = uri;
            Identities = new List<TeamFoundationIdentity>();
            Teams = new List<TeamFoundationTeam>();
            RegistrationEntries = new List<RegistrationEntry>();
            WorkItemStore = new WorkItemStore(this);
            AttachmentFolder = Path.Combine(Path.GetTempPath(), "TfsServer", Guid.NewGuid().ToString("N"));
        }

        /// <summary>The server of a collection URI, created empty on first use.</summary>
        public static TfsServer Get(Uri uri)
        {
            string key = uri.ToString().TrimEnd('/');
            lock (Servers)
            {
                TfsServer server;
                if (!Servers.TryGetValue(key, out server))
                {
                    Servers[key] = server = new TfsServer(uri);
                }
                return server;
            }
        }

        public Uri Uri { get; private set; }

        public IList<TeamFoundationIdentity> Identities { get; private set; }

        public IList<TeamFoundationTeam> Teams { get; private set; }

        public IList<RegistrationEntry> RegistrationEntries { get; private set; }

        public WorkItemStore WorkItemStore { get; private set; }

        internal string AttachmentFolder { get; private set; }

        /// <summary>Adds a user who may sign in with the account name and password given.</summary>
        public TeamFoundationIdentity AddAccount(string displayName, string accountName, string domain, string mailAddress, string password)
        {
            var identity = new TeamFoundationIdentity(displayName, accountName, domain, mailAddress, false);
            Identities.Add(identity);
            _passwords[identity] = password;
            return identity;
        }

        public TeamFoundationTeam AddTeam(Project project, string name, params TeamFoundationIdentity[] members)
        {
            var identity = new TeamFoundationIdentity(name, name, null, null, true);
            Identities.Add(identity);
            var team = new TeamFoundationTeam(identity, project.Uri.ToString(), members.ToList());
            Teams.Add(team);
            return team;
        }

        internal TeamFoundationIdentity FindAccount(string accountName, string password)
        {
            return _passwords.Where(p => string.Equals(p.Key.GetAttribute(IdentityAttributeTags.AccountName, null), accountName, StringComparison.OrdinalIgnoreCase) && p.Value == password)
                .Select(p => p.Key).FirstOrDefault();
        }

        internal int NextNodeId()
        {
            return ++_lastNodeId;
        }

        internal object GetService(Type serviceType, TfsConnection connection)
        {
            if (!connection.HasAuthenticated) connection.EnsureAuthenticated();
            if (serviceType == typeof(WorkItemStore)) return WorkItemStore;
            // Each call here builds a new service object, whereas a real connection hands out one
            // cached instance per service type.
            if (serviceType == typeof(IRegistration)) return new Registration(RegistrationEntries);
            if (serviceType == typeof(IIdentityManagementService)) return new IdentityManagementService(Identities);
            if (serviceType == typeof(ICommonStructureService4)) return new CommonStructureService(WorkItemStore);
            if (serviceType == typeof(TfsTeamService)) return new TfsTeamService(this);
            return null;
        }
    }
}
