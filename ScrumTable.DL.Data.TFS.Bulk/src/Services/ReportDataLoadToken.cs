/*
 * Load token for a report. The reference is the raw catalog item from the reporting service, the
 * result is the CacheReport, and the token also carries the report's full URI.
 */
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Services.Reporting;
using ReportService = ScrumTable.DL.Data.TFS.Services.Reporting.ReportService;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class ReportDataLoadToken : ElementDataLoadToken<ReportService.CatalogItem, CacheReport>
    {
        internal System.Uri FullReportPath { get; private set; }

        internal ReportDataLoadToken(ReportService.CatalogItem rawReport, System.Uri fullReportPath)
            : base(rawReport)
        {
            FullReportPath = fullReportPath;
        }
    }
}
