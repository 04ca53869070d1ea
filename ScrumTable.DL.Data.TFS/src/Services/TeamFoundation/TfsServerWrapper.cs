using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Security;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// Wraps one TfsTeamProjectCollection and the services taken from it. After disposal the
    /// connection field is null, so any member that reads it throws NullReferenceException.
    /// </summary>
    public class TfsServerWrapper : DisposeBase
    {
        /// <summary>
        /// {0} is the collection Uri and {1} the member id, giving "&lt;collection
        /// uri&gt;/_api/_common/IdentityImage?id=&lt;member id&gt;".
        /// </summary>
        private const string Tfs11MemberIdAPIUri = "{0}/_api/_common/IdentityImage?id={1}";
        private TfsTeamProjectCollection _teamFoundationServer;
        private readonly WorkItemStore _workItems = null;
        private readonly IRegistration _registrations = null;
        private readonly IIdentityManagementService _identityManagement = null;
        private readonly ConnectionInformation _connectionInfo;
        private ICommonStructureService4 _structureService = null;
        private TfsTeamService _tfsTeamService = null;

        /// <summary>
        /// Gets a value indicating whether this object has an authenticated connection to a Team Foundation Server.
        /// </summary>
        public bool HasAuthenticated
        {
            get { return _teamFoundationServer.HasAuthenticated; }
        }

        /// <summary>
        /// Gets the work items.
        /// </summary>
        /// <value>
        /// The work items.
        /// </value>
        public WorkItemStore WorkItems
        {
            get { return _workItems; }
        }

        /// <summary>
        /// Gets the registrations.
        /// </summary>
        /// <value>
        /// The registrations.
        /// </value>
        public IRegistration Registrations
        {
            get { return _registrations; }
        }

        /// <summary>
        /// Gets the identity management.
        /// </summary>
        /// <value>
        /// The identity management.
        /// </value>
        public IIdentityManagementService IdentityManagement
        {
            get { return _identityManagement; }
        }

        /// <summary>
        /// Gets the authorized identity.
        /// </summary>
        /// <value>
        /// The authorized identity.
        /// </value>
        public TeamFoundationIdentity AuthorizedIdentity
        {
            get { return _teamFoundationServer.ConfigurationServer.AuthorizedIdentity; }
        }

        /// <summary>
        /// Gets the connection information used to connect to the team foundation server.
        /// </summary>
        public ConnectionInformation ConnectionInformation
        {
            get { return _connectionInfo; }
        }

        /// <summary>
        /// Gets the native TFS connection object.
        /// </summary>
        /// <value>
        /// The native connection.
        /// </value>
        public TfsConnection NativeConnection
        {
            get { return _teamFoundationServer; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsServerWrapper"/> class.
        /// </summary>
        /// <param name="connectionInfo">a connection credential constructed for TFS communication.</param>
        /// <param name="endSystemUri">The URI pointing to the TFS server. Make sure to include the protocol (http/https)</param>
        public TfsServerWrapper(ConnectionInformation connectionInfo, Uri endSystemUri)
        {
            // Only connectionInfo is asserted, because its NetworkCredentials are read on the next
            // line.
            PreCondition.AssertNotNull(connectionInfo, "connectionInfo");

            // This must be assigned before any GetService call, including those in Initialize,
            // since GetService reads this field.
            _teamFoundationServer = new TfsTeamProjectCollection(endSystemUri, connectionInfo.NetworkCredentials);
            _connectionInfo = connectionInfo;
            // Each service is fetched once here and cached, so the properties always return these
            // same instances.
            _workItems = GetService<WorkItemStore>();
            _registrations = GetService<IRegistration>();
            _identityManagement = GetService<IIdentityManagementService>();
            Initialize();
        }

        /// <summary>
        /// Tries to connect to the Team Foundation Server and to authenticate this object.
        /// </summary>
        /// <returns>
        /// true, if the server could be contacted and the authentication succeeded, false otherwise.
        /// </returns>
        public bool EnsureConnected()
        {
            // Any exception from EnsureAuthenticated propagates to the caller. False comes back
            // only when the call completes without leaving the connection authenticated.
            EnsureAuthenticated();

            return HasAuthenticated;
        }

        /// <summary>
        /// Tries to contact the Team Foundation Server and to authenticate this object.
        /// </summary>
        public void EnsureAuthenticated()
        {
            _teamFoundationServer.EnsureAuthenticated();
        }

        /// <summary>
        /// Gets an instance of a well known team foundation service.
        /// </summary>
        /// <typeparam name="T">the desired interface type</typeparam>
        /// <returns>an instance of a well known team foundation service implementing the given interface</returns>
        public T GetService<T>()
        {
            // A direct cast: a returned object that does not implement T throws
            // InvalidCastException, while a null result comes back as null for reference types.
            return (T) _teamFoundationServer.GetService(typeof (T));
        }

        /// <summary>
        /// Performs the cleanup of the managed resources associated with this object.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _teamFoundationServer.Dispose();
            // Cleared so later member access fails rather than using a disposed connection.
            _teamFoundationServer = null;
        }

        /// <summary>
        /// Gets the TFS 2012 ICommonStructureService4 service.
        /// </summary>
        public ICommonStructureService4 StructureService
        {
            get { return _structureService; }
        }

        /// <summary>
        /// Gets the TfsTeamService.
        /// </summary>
        /// <value>
        /// The TFS team service object.
        /// </value>
        public TfsTeamService TfsTeamService
        {
            get { return _tfsTeamService; }
        }

        /// <summary>
        /// Creates a Uri out of a string that contains the image URL for a team member if available
        /// </summary>
        /// <param name="memberId">The member id to get the uri for.</param>
        /// <returns>a uri object.</returns>
        public Uri GetTeamIdentityImageUri(string memberId)
        {
            Uri returnUri;
            // Returns null when memberId is null or empty, or when the formatted text is not a
            // valid absolute URI. memberId is placed into the query as given.
            if (!string.IsNullOrEmpty(memberId)
                && Uri.TryCreate(string.Format(Tfs11MemberIdAPIUri, _teamFoundationServer.Uri, memberId),
                                     UriKind.Absolute,
                                     out returnUri))
            {
                return returnUri;
            }
            return null;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Cached like the services above and returned as is by StructureService and
            // TfsTeamService.
            _structureService = GetService<ICommonStructureService4>();
            _tfsTeamService = GetService<TfsTeamService>();
        }
    }
}
