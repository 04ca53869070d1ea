using System;

namespace ScrumTable.Common.Monitoring
{
    /// <summary>
    /// Receives the progress of a data import, split into named sub-progresses.
    /// </summary>
    public interface IDataImportMonitor
    {
        void StartSubProgress(string identifier);

        /// <summary>
        /// Reports the progress in percent.
        /// </summary>
        void ReportProgress(string identifier, byte current);

        void ReportProgress(string identifier, int current, int max);

        /// <summary>
        /// Ends the sub-progress; e is the error it ended with, or null.
        /// </summary>
        void EndSubProgress(string identifier, Exception e);
    }
}
