/*
 * Checks the driver's TFS service rules against an in-memory server: each test first registers
 * services, projects or work items on `_server`, then connects as a test account through
 * `TfsConnector`. The first test reads report and portal addresses from registration entries and
 * builds report URLs. The second test builds WIQL ID conditions, runs them, and covers empty
 * conditions and empty query text.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common.Net;
using ScrumTable.Common.Security;
using ScrumTable.DL.Data.TFS.Services.Reporting;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using Xunit;

namespace ScrumTable.Tests.Tfs
{
    /// <summary>
    /// The rules of the TFS services the driver's load and save rest on.
    /// </summary>
    public class TfsServiceRuleTests
    {
        /// <summary>
        /// The random GUID segment gives each test class instance, and so each xUnit test, its own
        /// server address.
        /// </summary>
        private readonly TfsServer _server = TfsServer.Get(new Uri("http://localhost:8080/tfs/" + Guid.NewGuid().ToString("N")));

        private TfsServerWrapper Connect()
        {
            _server.AddAccount("Jane Doe", "jane", "EXAMPLE", "jane@example.org", "secret");
            // The credentials match the account just added, so the connect call authenticates
            // against it.
            return new TfsConnector(new ConnectionInformation("jane", "secret"), _server.Uri).Connect();
        }

        [Fact]
        public void ReportAndPortalAddressesAreTakenFromTheProjectsRegistrations()
        {
            _server.RegistrationEntries.Add(new RegistrationEntry("Reports", new[] { new ServiceInterface("ReportWebServiceUrl", "http://localhost/ReportServer/ReportService2005.asmx") }));
            _server.RegistrationEntries.Add(new RegistrationEntry("TeamProjects", new[]
                {
                    new ServiceInterface("Scrum:ReportFolder", "/TfsReports/Scrum"),
                    new ServiceInterface("Scrum:Portal", "http://localhost/sites/Scrum")
                }));

            using (TfsServerWrapper server = Connect())
            {
                var loader = new TfsRegistrationLoader(server.Registrations);
                // The registration is keyed by the project name taken from the `Scrum:` prefix of
                // the `TeamProjects` entries.
                ServiceRegistration reports = loader.GetReportingServerUris().Single(pair => pair.Key == "Scrum").Value;
                Assert.Equal(new Uri("http://localhost/ReportServer/ReportService2005.asmx"), reports.ServiceUri);
                Assert.Equal(new Uri("http://localhost/sites/Scrum"), loader.GetSharepointServerUris()["Scrum"].PortalUri);

                var reporting = new RsContext(reports, server.ConnectionInformation);
                // The report path goes after `?` on the report server root, which drops the
                // `ReportService2005.asmx` segment, e.g. `/TfsReports/Scrum/Burndown` becomes
                // `ReportServer?/TfsReports/Scrum/Burndown`.
                Assert.Equal("http://localhost/ReportServer?/TfsReports/Scrum/Burndown", reporting.GetAbsolutPathFromReportPath("/TfsReports/Scrum/Burndown").ToString());
                // With no registered report service, the report list is empty.
                Assert.Empty(new RsContext(ServiceRegistration.Empty, server.ConnectionInformation).GetReportList());
            }
        }

        [Fact]
        public void IdQueriesFindTheirWorkItemsAndACombinationWithAnEmptyConditionIsEmpty()
        {
            Project project = _server.WorkItemStore.AddProject("Scrum");
            // The one `Task` type has a transition from `''` to `Active`, so a new item gets an
            // initial state and can be saved.
            WorkItemType type = project.AddWorkItemType("<WITD><WORKITEMTYPE name='Task'><FIELDS/><WORKFLOW><STATES><STATE value='Active'/></STATES>"
                + "<TRANSITIONS><TRANSITION from='' to='Active'/></TRANSITIONS></WORKFLOW></WORKITEMTYPE></WITD>");
            int[] ids = Enumerable.Range(1, 3).Select(i => { var item = new WorkItem(type) { Title = "Task " + i }; item.Save(); return item.Id; }).ToArray();

            using (TfsServerWrapper server = Connect())
            {
                var byId = new WiqlQueryBuilder();
                // Only the first and third IDs are OR-ed, so the query must leave out the second
                // item.
                byId.AppendIdOrConditions(new[] { ids[0], ids[2] });
                var query = new WiqlQueryBuilder("SELECT [System.Id] FROM WorkItems WHERE {0}", byId.ToString());
                // The keys are sorted because the test does not rely on the order of the results.
                Assert.Equal(new[] { ids[0], ids[2] }, server.WorkItems.QueryWorkItemsAndIndex(query, new Hashtable()).Keys.OrderBy(id => id));

                // Combining with an empty builder gives an empty string, not a dangling `AND`.
                Assert.Equal(0, WiqlQueryBuilder.CombineWithAndCondition(byId, new WiqlQueryBuilder()).Length);
                Assert.Empty(server.WorkItems.QueryWorkItems(string.Empty, null));
            }
        }
    }
}
