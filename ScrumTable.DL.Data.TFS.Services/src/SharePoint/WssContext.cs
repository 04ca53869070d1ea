namespace ScrumTable.DL.Data.TFS.Services.SharePoint
{
    using System.Collections.Generic;
    using System.Net;

    using ScrumTable.Common;
    using ScrumTable.Common.Logging;
    using ScrumTable.Common.Net;
    using ScrumTable.Common.Security;

    /// <summary>
    ///   Describes a context for retrieving Windows Sharepoint information.
    /// </summary>
    public class WssContext
    {
        #region Constants

        /// <summary>
        ///   Describes the member format to query the user list.
        /// </summary>
        private const string MemberFormat = @"{0}\{1}";

        #endregion

        #region Fields

        /// <summary>
        ///   Describes the network registration of the used WSS service.
        /// </summary>
        private readonly ServiceRegistration _wssServiceReg;

        /// <summary>
        ///   Describes the iteration list which can be processed by clients.
        /// </summary>
        private readonly WssIterationList _iterationList;

        /// <summary>
        ///   Describes the current version of the iteration list.
        /// </summary>
        private string _iterationListVersion;

        /// <summary>
        ///   Describes the user list which can be processed by clients.
        /// </summary>
        private readonly WssUserList _userList;

        /// <summary>
        ///   Describes the current version of the user list.
        /// </summary>
        private string _userListVersion;

        /// <summary>
        ///   Indicates if the wss pages are connected or not.
        /// </summary>
        private volatile bool _isConnected;

        /// <summary>
        ///   Describes the connectivity to wss list status.
        /// </summary>
        private volatile bool _connectionChecked;

        /// <summary>
        ///   Describes the cached user list indexed by account member name.
        /// </summary>
        private IDictionary<string, WssUser> _users;

        /// <summary>
        ///   Describes the cached iteration list indexed by id.
        /// </summary>
        private IDictionary<int, WssIteration> _iterations;

        #endregion

        #region .ctor

        /// <summary>
        ///   Initializes a new instance of the <see cref="WssContext" /> class.
        /// </summary>
        /// <param name="wssUri">
        /// Describes the wss service registration for the sharepoint site. This Uri the scalability site term store list uri.
        /// </param>
        /// <param name="connectionCtx">
        /// The connection context.
        /// </param>
        public WssContext(ServiceRegistration wssUri, ConnectionInformation connectionCtx)
        {
            PreCondition.AssertNotNull(wssUri, "wssUri");
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

            this._wssServiceReg = wssUri;
            this._iterationList = new WssIterationList(connectionCtx);
            this._userList = new WssUserList(connectionCtx);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Without a service uri the portal is never contacted and the context always
                // reports disconnected.
                if (this.CanConnect)
                {
                    try
                    {
                        // The check is made only once; a failed connection is not retried on later
                        // calls, so the context stays disconnected.
                        if (!this._connectionChecked)
                        {
                            // The flag is set before connecting so that a throwing EnsureConnected
                            // is not repeated.
                            this._connectionChecked = true;
                            this.EnsureConnected();
                        }
                    }
                    catch (WebException ex)
                    {
                        Logger<WssContext>.Warn(Properties.Resources.ExcWssAuthentication, ex);
                    }

                    return this._isConnected;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether connect.
        /// </summary>
        private bool CanConnect
        {
            get
            {
                return this._wssServiceReg.HasServiceUri;
            }
        }

        /// <summary>
        ///   Gets the cached users which are recognized by the WSS service.
        /// </summary>
        private IDictionary<string, WssUser> Users
        {
            get
            {
                // Lists are loaded lazily on first use and never refreshed, so later changes on
                // the portal are not seen.
                if (this._users == null)
                {
                    this._users = this._userList.Get(this._wssServiceReg.PortalUri);
                }

                return this._users;
            }
        }

        /// <summary>
        ///   Gets the cached iterations which are recognized by the WSS service.
        /// </summary>
        private IDictionary<int, WssIteration> Iterations
        {
            get
            {
                if (this._iterations == null)
                {
                    this._iterations = this._iterationList.Get(this._wssServiceReg.PortalUri);
                }

                return this._iterations;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the iteration or a default value if the iteration could not be evaluated.
        /// </summary>
        /// <param name="iterationId">
        /// The id of the iteration to retrieve.
        /// </param>
        /// <param name="iterationName">
        /// The default name if iteration could not be evaluated by its id.
        /// </param>
        /// <returns>
        /// The iteration if existing else a default representation. Never null.
        /// </returns>
        public WssIteration GetIterationOrDefault(int iterationId, string iterationName)
        {
            // IsConnected is checked first, so Iterations is never loaded from an unreachable
            // portal.
            if (this.IsConnected && this.Iterations.ContainsKey(iterationId))
            {
                return this.Iterations[iterationId];
            }

            return new WssIteration(iterationId, iterationName);
        }

        /// <summary>
        /// Gets the iteration or a creates it if value could not be evaluated.
        /// </summary>
        /// <param name="iterationId">
        /// The id of the iteration to retrieve.
        /// </param>
        /// <param name="iterationName">
        /// The name if iteration could not be evaluated by its id.
        /// </param>
        /// <returns>
        /// The iteration if existing else a default representation. Never null.
        /// </returns>
        public WssIteration GetIterationOrCreate(int iterationId, string iterationName)
        {
            if (this.IsConnected)
            {
                if (this.Iterations.ContainsKey(iterationId))
                {
                    return this.Iterations[iterationId];
                }

                // A new iteration is stored on the portal but not in the cached dictionary, so a
                // repeated call adds it again.
                var user = new WssIteration(iterationId, iterationName);
                AddIteration(user);

                return user;
            }

            return new WssIteration(iterationId, iterationName);
        }

        /// <summary>
        /// Gets the WssUser registered on Scalability site.
        /// </summary>
        /// <param name="accountName">
        /// The account name of the user account.
        /// </param>
        /// <param name="domainName">
        /// The account domain name of the user account.
        /// </param>
        /// <returns>
        /// The wss user.
        /// </returns>
        public WssUser GetUserOrDefault(string accountName, string domainName)
        {
            // Keys are "domain\account" in lower case, e.g. "CORP\Jane" becomes "corp\jane", so
            // lookups ignore case.
            string member = string.Format(MemberFormat, domainName, accountName).ToLowerInvariant();
            if (this.IsConnected && this.Users.ContainsKey(member))
            {
                return this.Users[member];
            }

            // The fallback user has the account name and an empty second value.
            return new WssUser(accountName, string.Empty);
        }

        /// <summary>
        /// Updates the given iteration.
        /// </summary>
        /// <param name="toUpdate">
        /// The iteration to update.
        /// </param>
        public void UpdateIteration(WssIteration toUpdate)
        {
            // The version read at connect time is sent along; before a successful connect it is
            // null.
            this._iterationList.Update(this._wssServiceReg.PortalUri, this._iterationListVersion, toUpdate);
        }

        /// <summary>
        /// Adds the given iteration.
        /// </summary>
        /// <param name="toAdd">
        /// The iteration to add.
        /// </param>
        public void AddIteration(WssIteration toAdd)
        {
            this._iterationList.Add(this._wssServiceReg.PortalUri, this._iterationListVersion, toAdd);
        }

        #endregion

        #region Hidden methods

        /// <summary>
        ///   Ensures that this context is connected.
        /// </summary>
        private void EnsureConnected()
        {
            if (!this._isConnected)
            {
                this._iterationListVersion = this._iterationList.Connect(this._wssServiceReg.PortalUri);
                this._userListVersion = this._userList.Connect(this._wssServiceReg.PortalUri);

                // Both lists must report a version; if either is empty the context stays
                // disconnected and a warning is logged.
                if (string.IsNullOrEmpty(this._iterationListVersion) || string.IsNullOrEmpty(this._userListVersion))
                {
                    Logger<WssContext>.Warn(Properties.Resources.ExcWssContextInitialization);
                    return;
                }

                this._isConnected = true;
            }
        }

        #endregion
    }
}
