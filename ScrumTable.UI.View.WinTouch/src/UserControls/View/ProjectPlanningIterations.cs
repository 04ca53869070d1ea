/*
 * Lays out, in a row that scrolls sideways, one column of story names for the project backlog and
 * one for each iteration of the current project, ordered by start time. Every column is a
 * drag-and-drop list of new UserStoryViewModel wrappers. Dropping a story adds it to the column's
 * domain collection and rebuilds all columns from the collections.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// The product backlog beside the sprints: a story dropped on a sprint is planned for it,
    /// dropped on the backlog it leaves its sprint.
    /// </summary>
    public class ProjectPlanningIterations : ScrumUserControl
    {
        private readonly StackPanel _columns = new StackPanel { Orientation = Orientation.Horizontal };

        public ProjectPlanningIterations()
        {
            Content = new ScrollViewer { Content = _columns, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            Loaded += (sender, e) => CreateColumns();
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        private void CreateColumns()
        {
            _columns.Children.Clear();
            Project project = (ScrumData == null) ? null : ScrumData.CurrentProject;
            if (project == null)
            {
                return;
            }
            AddColumn("Backlog", project.Stories, project.Stories);
            foreach (Iteration iteration in project.Iterations.OrderBy(iteration => iteration.StartTime))
            {
                AddColumn(iteration.Name, iteration.Stories, iteration.Stories);
            }
        }

        /// <summary>
        /// The stories are only read to fill the list and the target is only written on a drop;
        /// both callers pass the same collection for both.
        /// </summary>
        private void AddColumn(string title, System.Collections.Generic.IEnumerable<UserStory> stories, DomainCollection<UserStory> target)
        {
            var list = new SurfaceDragDropListBox
            {
                ItemsSource = stories.Select(story => new UserStoryViewModel(story)).ToList(),
                DisplayMemberPath = "Name",
                AllowDrop = true,
                Width = 250,
                CanDragDrop = item => item is UserStoryViewModel ? CanDropResult.CanDrop : CanDropResult.None
            };
            SurfaceDragDrop.AddDropHandler(list, (sender, e) =>
            {
                var story = e.Cursor.Data as UserStoryViewModel;
                // A story already in the target is ignored, so dropping it on the column it came
                // from changes nothing and skips the rebuild.
                if (story != null && !target.Contains(story.Original))
                {
                    target.Add(story.Original);
                    // Rebuilding replaces every list, because the view models were copied into
                    // plain lists that would not show the added story.
                    CreateColumns();
                }
            });
            var column = new DockPanel();
            var header = new Label { Content = title, FontWeight = FontWeights.Bold };
            DockPanel.SetDock(header, Dock.Top);
            column.Children.Add(header);
            column.Children.Add(list);
            _columns.Children.Add(column);
        }
    }
}
