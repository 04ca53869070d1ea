/*
 * Shows the data source's projects and the iterations of the selected project. Choose stores the
 * selection in the current login account, makes it current and loads the project's data. On load,
 * the lists are filled and the current project and iteration are selected; selecting the project
 * fills the iteration list through the project list's SelectionChanged handler.
 */
using System.Linq;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View.Screens
{
    /// <summary>
    /// Chooses the project and the sprint to work on; the choice is kept with the account.
    /// </summary>
    public class ProjectSetting : ScrumUserControl
    {
        private readonly ListBox _projects = new SurfaceListBox { DisplayMemberPath = "Name" };
        private readonly ListBox _iterations = new SurfaceListBox { DisplayMemberPath = "Name" };

        public ProjectSetting()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_projects);
            panel.Children.Add(_iterations);
            var choose = new SurfaceButton { Content = "Choose" };
            choose.Click += (sender, e) => Choose();
            panel.Children.Add(choose);
            Content = panel;
            _projects.SelectionChanged += (sender, e) =>
            {
                var project = _projects.SelectedItem as Project;
                _iterations.ItemsSource = (project == null) ? null : project.Iterations.ToList();
            };
            Loaded += (sender, e) =>
            {
                if (ScrumData != null && ScrumData.DataContext != null)
                {
                    _projects.ItemsSource = ScrumData.DataContext.Projects.ToList();
                    _projects.SelectedItem = ScrumData.CurrentProject;
                    // This finds the iteration only when the current project is among the listed
                    // ones, since selecting it above fills the iteration list synchronously.
                    _iterations.SelectedItem = ScrumData.CurrentIteration;
                }
            };
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        private void Choose()
        {
            var project = _projects.SelectedItem as Project;
            if (project == null)
            {
                return;
            }
            var iteration = _iterations.SelectedItem as Iteration;
            var account = ScrumData.AccountManager.CurrentLoginAccount;
            account.ProjectId = project.Id;
            // No selected iteration is stored as a null IterationId, so a project can be chosen
            // without a sprint.
            account.IterationId = (iteration == null) ? null : iteration.Id;
            // The ids are taken from the account just set, so the stored choice and the current
            // one agree.
            ScrumData.SetCurrentProjectAndIteration(account.ProjectId, account.IterationId);
            project.LoadData(null);
        }
    }
}
