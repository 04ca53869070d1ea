using System;

namespace ScrumTable.Common.Monitoring
{
    /// <summary>
    /// A monitor for an import whose progress nobody follows.
    /// </summary>
    public class NullDataImportMonitor : IDataImportMonitor
    {
        public void StartSubProgress(string identifier)
        {
        }

        public void ReportProgress(string identifier, byte current)
        {
        }

        public void ReportProgress(string identifier, int current, int max)
        {
        }

        public void EndSubProgress(string identifier, Exception e)
        {
        }
    }
}
