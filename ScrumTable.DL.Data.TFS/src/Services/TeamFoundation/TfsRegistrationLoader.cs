using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Server;
using ScrumTable.Common;
using ScrumTable.Common.Text;
using ScrumTable.Common.Net;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// The registration loader loads project settings like reporting and sharepoint server urls from TFS.
    /// </summary>
    public class TfsRegistrationLoader
    {
        /// <summary>
        /// The registration item "TeamProjects".
        /// </summary>
        private const string TeamProjectsRegistration = "TeamProjects";

        /// <summary>
        /// The mapping for reports to use.
        /// </summary>
        private const string ReportsMapping = "ReportServer";

        /// <summary>
        /// The registration service key "Reports".
        /// </summary>
        private const string ReportsRegistration = "Reports";

        /// <summary>
        /// The registration service name of tfs project collection registration extension.
        /// The postfix of "ReportFolder".
        /// </summary>
        private const string ReportsRegistrationPostfix = ":ReportFolder";

        /// <summary>
        /// The registration item "ReportWebServiceUrl".
        /// </summary>
        private const string ReportsServerBaseReportsUrl = "ReportWebServiceUrl";

        /// <summary>
        /// The registration service name of tfs project collection registration extension.
        /// The postfix of "Portal".
        /// </summary>
        private const string WssRegistrationPostfix = ":Portal";

        /// <summary>
        /// The tfs registration service.
        /// </summary>
        private readonly IRegistration _regSvc;

        /// <summary>
        /// Array which saves the team projects registration.
        /// </summary>
        private readonly RegistrationEntry[] _teamProjects;

        /// <summary>
        /// Array which saves the reports registration.
        /// </summary>
        private readonly RegistrationEntry[] _reports;

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsRegistrationLoader"/> class.
        /// </summary>
        /// <param name="regSvc">The registration service for receiving registration information.</param>
        public TfsRegistrationLoader(IRegistration regSvc)
        {
            // Both registration arrays are read once here, so later calls work on this snapshot
            // and never query the service again.
            PreCondition.AssertNotNull(regSvc, "regSvc");

            this._regSvc = regSvc;

            this._teamProjects = _regSvc.GetRegistrationEntries(TeamProjectsRegistration);
            this._reports = _regSvc.GetRegistrationEntries(ReportsRegistration);
        }

        /// <summary>
        /// Gets dictionary which contains project collection and the appropriate server uri's
        /// where the sharepoint server can be reached, including project collection access.
        /// </summary>
        /// <returns>Dictionary containing project collection and server uris.</returns>
        public IDictionary<string, ServiceRegistration> GetSharepointServerUris()
        {
            var wssServerUris = new Dictionary<string, ServiceRegistration>();

            Uri parsedUri;

            // Only "TeamProjects" interfaces whose name ends in ":Portal" are used. The key is the
            // name passed through TrimEnd with that postfix.
            foreach (var wssEntry in GetTeamProjectServiceInterface(WssRegistrationPostfix))
            {
                // Relative and absolute URLs are both accepted. An entry whose Url does not parse
                // is skipped without notice.
                if (Uri.TryCreate(wssEntry.Url, UriKind.RelativeOrAbsolute, out parsedUri))
                {
                    // Dictionary.Add throws ArgumentException if two interfaces produce the same
                    // key.
                    wssServerUris.Add(
                        wssEntry.Name.TrimEnd(WssRegistrationPostfix),
                        new ServiceRegistration(parsedUri, null));
                }
            }

            return wssServerUris;
        }

        /// <summary>
        /// Gets dictionary which contains project collection and the appropriate server uri's
        /// where the reporting server can be reached, including project collection access.
        /// </summary>
        /// <returns>Dictionary containing project collection and reporting server uris.</returns>
        public IDictionary<string, ServiceRegistration> GetReportingServerUris()
        {
            var reportServerUris = new Dictionary<string, ServiceRegistration>();

            var rsServiceUrl = GetReportsServiceUrl();
            // The result stays empty when no "ReportWebServiceUrl" is registered or no render URL
            // can be built from it.
            if (rsServiceUrl != null)
            {
                var rsRenderUrl = GetReportsRenderUrl(rsServiceUrl);
                if (rsRenderUrl != null)
                {
                    foreach (var e in GetTeamProjectServiceInterface(ReportsRegistrationPostfix))
                    {
                        // Each entry pairs the render URL combined with the project's report
                        // folder with the web service URL. A duplicate key throws
                        // ArgumentException.
                        reportServerUris.Add(
                            e.Name.TrimEnd(ReportsRegistrationPostfix),
                            new ServiceRegistration(UriUtil.CombineQueryAsPath(rsRenderUrl, e.Url), rsServiceUrl));
                    }
                }
            }

            return reportServerUris;
        }

        /// <summary>
        /// Gets the registration service items for the given registration prefix.
        /// </summary>
        /// <param name="postfix">The postfix to search for.</param>
        /// <returns>The found registration service items.</returns>
        private IEnumerable<ServiceInterface> GetTeamProjectServiceInterface(String postfix)
        {
            // Flattens the service interfaces of all team project entries. EndsWith is
            // case-sensitive, and a null interface name throws NullReferenceException.
            return this._teamProjects
                .SelectMany(entry => entry.ServiceInterfaces, (entry, service) => new { entry, service })
                .Where(e => e.service.Name.EndsWith(postfix))
                .Select(e => e.service);
        }

        /// <summary>
        /// Gets the service interface for the configured report service.
        /// </summary>
        /// <returns>Service uri for the configured report service</returns>
        private Uri GetReportsServiceUrl()
        {
            // Takes the first interface named exactly "ReportWebServiceUrl" across all "Reports"
            // entries, in array order.
            string rsBaseUrl = this._reports
                .SelectMany(entry => entry.ServiceInterfaces, (entry, service) => new { entry, service })
                .Where(e => e.service.Name == ReportsServerBaseReportsUrl)
                .Select(e => e.service.Url)
                .FirstOrDefault();

            if (!String.IsNullOrEmpty(rsBaseUrl))
            {
                // Unlike the TryCreate calls elsewhere, a value that is not an absolute URI throws
                // UriFormatException out of GetReportingServerUris.
                return new Uri(rsBaseUrl);
            }

            return null;
        }

        /// <summary>
        /// Gets the report render url.
        /// </summary>
        /// <param name="reportsWebService">The reports web service.</param>
        /// <returns>The report service uri for the render url.</returns>
        private Uri GetReportsRenderUrl(Uri reportsWebService)
        {
            if (reportsWebService != null)
            {
                // Keeps only scheme, host and port. For example, a service at path /a/b.asmx on
                // host:8443 renders under host:8443/ReportServer.
                string rsUrl = reportsWebService.GetLeftPart(UriPartial.Authority);

                // Appends the mapping with exactly one separating slash.
                if (rsUrl.EndsWith("/"))
                {
                    rsUrl += ReportsMapping;
                }
                else
                {
                    rsUrl += "/" + ReportsMapping;
                }

                Uri reportsRenderUrl;
                if (Uri.TryCreate(rsUrl, UriKind.RelativeOrAbsolute, out reportsRenderUrl))
                {
                    return reportsRenderUrl;
                }
            }

            return null;
        }
    }
}
