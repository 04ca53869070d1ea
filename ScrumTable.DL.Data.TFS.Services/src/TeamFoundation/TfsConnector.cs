namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    using System;

    using Microsoft.TeamFoundation.Client;

    using ScrumTable.Common;
    using ScrumTable.Common.Security;

    /// <summary>
    ///   Connects the DataLayer to TFS.
    /// </summary>
    public class TfsConnector
    {
        #region Constants and Fields

        /// <summary>
        /// The connect info.
        /// </summary>
        private readonly ConnectionInformation _toConnect;

        /// <summary>
        ///   The uri of the TFS server.
        /// </summary>
        private readonly Uri _backEndSystemUri;

        #endregion

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsConnector"/> class.
        /// </summary>
        /// <param name="toConnect">
        /// To connect.
        /// </param>
        /// <param name="backEndSystemUri">
        /// The back end system uri.
        /// </param>
        public TfsConnector(ConnectionInformation toConnect, Uri backEndSystemUri)
        {
            PreCondition.AssertNotNull(toConnect, "toConnect");
            PreCondition.AssertNotNull(backEndSystemUri, "backEndSystemUri");

            this._toConnect = toConnect;
            this._backEndSystemUri = backEndSystemUri;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Connects to back end system.
        /// </summary>
        /// <returns>
        /// The TfsServerWrapper.
        /// </returns>
        public TfsServerWrapper Connect()
        {
            // A server that does not report itself as authenticated is turned into null and then
            // into an exception, so Connect never returns null.
            TfsServerWrapper connection = this.DoConnect();
            if (connection == null)
            {
                throw new TfsConnectorException(Properties.Resources.ExcTfsConnectionException);
            }

            return connection;
        }

        #endregion

        #region Hidden methods

        /// <summary>
        /// Establishes the connection and checks that it has been authenticated.
        /// </summary>
        /// <returns>The connection to the server or null if not authenticated.</returns>
        private TfsServerWrapper DoConnect()
        {
            TfsServerWrapper server = null;

            try
            {
                server = this.EstablishConnection();
                // The unauthenticated wrapper is dropped without being disposed.
                if (server != null && !server.HasAuthenticated)
                {
                    server = null;
                }
            }
            catch (Exception)
            {
                // On failure the wrapper is disposed before the exception is rethrown; since the
                // assignment happens only after the constructor and the auth check succeed, it is
                // usually still null here.
                if (server != null)
                {
                    server.Dispose();
                    server = null;
                }

                throw;
            }

            return server;
        }

        /// <summary>
        /// Establishes the connection to the server.
        /// </summary>
        /// <returns>The connection.</returns>
        private TfsServerWrapper EstablishConnection()
        {
            TfsServerWrapper server = new TfsServerWrapper(this._toConnect, this._backEndSystemUri);
            // Authentication is forced here so that credential errors surface on connect, not on
            // the first query.
            server.EnsureAuthenticated();
            return server;
        }
        #endregion
    }
}
