namespace ScrumTable.DL.Data.TFS.Services.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ScrumTable.Common;
    using ScrumTable.Common.Logging;
    using ScrumTable.Common.Net;
    using ScrumTable.Common.Security;
    using ScrumTable.DL.Data.TFS.Services.Reporting.ReportService;

    /// <summary>
    ///   Describes a connection to report service available via SharePoint PS.
    /// </summary>
    public class RsContext
    {
        #region Constants

        /// <summary>
        ///   Describes the constant arguments to append when getting images from generic report call.
        /// </summary>
        public const string PostCommandArguments = "rs:Command=Render&rs:Format=IMAGE";

        #endregion

        #region Fields

        /// <summary>
        ///   Describes the connection information used to connect to report service.
        /// </summary>
        private readonly ConnectionInformation _connectionCtx;

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets the service uri.
        /// </summary>
        private ServiceRegistration ServiceRegistration { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance can connect.
        /// </summary>
        private bool CanConnect
        {
            get
            {
                return this.ServiceRegistration.HasServiceUri;
            }
        }

        #endregion

        #region .ctor

        /// <summary>
        ///   Initializes a new instance of the <see cref="RsContext" /> class.
        /// </summary>
        /// <param name="rsService">
        /// The registration for the RS service.
        /// </param>
        /// <param name="connectionCtx">
        /// The user connection.
        /// </param>
        public RsContext(ServiceRegistration rsService, ConnectionInformation connectionCtx)
        {
            PreCondition.AssertNotNull(rsService, "rsService");
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

            this._connectionCtx = connectionCtx;

            this.ServiceRegistration = rsService;
        }

        #endregion

        #region Public methods

        /// <summary>
        ///   Connects to report service.
        /// </summary>
        /// <returns>
        ///   The list of available reports.
        /// </returns>
        public IList<CatalogItem> GetReportList()
        {
            if (this.CanConnect)
            {
                using (var service = this.GetReportingService())
                {
                    try
                    {
                        // The portal query without its leading delimiter is used as the folder,
                        // searched recursively; only report items are kept.
                        return service.ListChildren(this.ServiceRegistration.PortalUri.GetQueryWithoutDelimiter(), true)
                                      .Where(report => report.Type == ItemTypeEnum.Report)
                                      .ToList();
                    }
                    catch (Exception ex)
                    {
                        // Errors while listing are logged and an empty list is returned; a service
                        // error does not reach the caller.
                        Logger<RsContext>.Error(Properties.Resources.ExcRsCtxReportListError, ex);
                    }
                }
            }

            return new CatalogItem[0];
        }

        /// <summary>
        ///   Gets the parameters for the given report.
        /// </summary>
        /// <param name="report">
        ///   The report to get the parameters for.
        /// </param>
        /// <returns>
        ///   The parameters defined to this report.
        /// </returns>
        public IList<ReportParameter> GetItemParameters(CatalogItem report)
        {
            PreCondition.AssertNotNull(report, "report");

            if (this.CanConnect)
            {
                using (var service = this.GetReportingService())
                {
                    // Only parameters that prompt the user and have prompt text are kept.
                    // Exceptions here are not caught, unlike in GetReportList.
                    return service.GetReportParameters(report.Path, null, true, null, null)
                                  .Where(
                                      parameter => parameter.PromptUser && !string.IsNullOrEmpty(parameter.Prompt))
                                  .ToList();
                }
            }

            return new ReportParameter[0];
        }

        /// <summary>
        /// Gets the locally prefixed path around report hrefs.
        /// </summary>
        /// <param name="path">Teh path to locally resolve.</param>
        /// <returns>Authority resolved path.</returns>
        public Uri GetAbsolutPathFromReportPath(string path)
        {
            // With a connection the path becomes the query of the portal uri; without one the path
            // is used as is, so the result may be relative.
            return new Uri(this.CanConnect ? this.ServiceRegistration.PortalUri.ReplaceQuery(path).ToString() : path, UriKind.RelativeOrAbsolute);
        }

        #endregion

        #region Hidden methods

        /// <summary>
        ///   Gets a proper initialized instance of ReportingService2005.
        /// </summary>
        /// <returns>
        ///   The ReportingService2005 proxy to make web service calls to Reporting services eg. SharePoint.
        /// </returns>
        private ReportingService2005 GetReportingService()
        {
            // A new proxy with the user's credentials is built for every call and disposed by the
            // caller.
            return new ReportingService2005
            {
                Url = this.ServiceRegistration.ServiceUri.ToString(), 
                Credentials = this._connectionCtx.NetworkCredentials
            };
        }

        #endregion
    }
}
