/*
 * Offers the reports of the current project for binding and turns a command whose parameter is a
 * Report into a ReportSelected event. ScrumData is filled in by Unity through the Dependency
 * attribute, so Reports gives an empty array until it is set, or while no project is open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.ViewModel.Tools
{
    /// <summary>
    /// The reports of the current project to choose from; choosing one raises ReportSelected.
    /// </summary>
    public class ViewModelReportSelector : ViewModelBase
    {
        public ViewModelReportSelector()
        {
            // The can-execute part is false for any parameter that is not a Report, so the cast in
            // the execute part is meant to meet only Reports.
            SelectReportCommand = new RelayCommand(report => OnReportSelected((Report)report), report => report is Report);
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        public IEnumerable<Report> Reports
        {
            get { return (ScrumData == null || ScrumData.CurrentProject == null) ? new Report[0] : (IEnumerable<Report>)ScrumData.CurrentProject.Reports; }
        }

        public ICommand SelectReportCommand { get; private set; }

        public event EventHandler<ReportSelectEventArgs> ReportSelected;

        private void OnReportSelected(Report report)
        {
            // Raises nothing while no handler is attached.
            if (ReportSelected != null)
            {
                ReportSelected(this, new ReportSelectEventArgs(report));
            }
        }
    }

    public class ReportSelectEventArgs : EventArgs
    {
        public ReportSelectEventArgs(Report report)
        {
            Report = report;
        }

        public Report Report { get; private set; }
    }
}
