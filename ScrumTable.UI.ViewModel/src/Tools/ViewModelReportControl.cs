/*
 * Exposes a report selection stored in the ElementManager under this control's Name, and resolves
 * it against the current project's reports. The URI and the post arguments of the matching report
 * are paired for the view in SelectedReportPair. Setting SelectedReport writes through to the
 * store and announces every property derived from it. Each getter reads the store again, so Name
 * must be set before any of them is used.
 */
using System;
using ScrumTable.Common.Collections;
using ScrumTable.Config.ElementManagement;
using ScrumTable.BL.DM.DataManagement;
using System.Linq;
using Unity;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel.Tools
{
    public class ViewModelReportControl : ViewModelBase 
    {
        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        public ReportConfig SelectedReport
        {
            get
            {
                // The selection is looked up by Name on every read and is not cached here.
                return ElementManager.GetReportControl(Name);
            }
            set
            {
                ElementManager.SetReportControl(Name, value);
                // HasReport and SelectedReportPair are computed from SelectedReport, so they are
                // announced along with it.
                SendPropertyChanged("SelectedReport");
                SendPropertyChanged("HasReport");
                SendPropertyChanged("SelectedReportPair");
            }
        }

        public Pair<Uri, string> SelectedReportPair
        {
            get
            {
                return new Pair<Uri, string>(SelectedReportUri, SelectedReportPost);
            }
        }

        public Uri SelectedReportUri
        {
            get
            {
                if (SelectedReport == null)
                {
                    return null;
                }

                // The stored selection is matched to a project report by name; if the current
                // project has no report of that name, the result is null.
                var report = ScrumData.CurrentProject.Reports.FirstOrDefault(x => x.Name == SelectedReport.Name);

                if (report != null)
                {
                    return report.FullPath;
                }

                return null;
            }
        }

        public string SelectedReportPost
        {
            get
            {
                if (SelectedReport == null)
                {
                    return null;
                }

                var report = ScrumData.CurrentProject.Reports.FirstOrDefault(x => x.Name == SelectedReport.Name);
                
                if (report != null)
                {
                    // The stored parameter pairs are copied into a new list of Pair objects before
                    // they are turned into post arguments.
                    return report.ToPostCommandArguments(SelectedReport.Parameter.Select(value => new Pair<string, string>(value.Left, value.Right)).ToList());
                }

                return null;
            }
        }

        public ReportState HasReport
        {
            get
            {
                if (SelectedReport == null)
                {
                    return ReportState.NotSelected;
                }

                // Any stored selection counts as Selected, even one that matches no report in the
                // project.
                return  ReportState.Selected;
            }
        }

        public string  Name { get; set; }
        
    }
}
