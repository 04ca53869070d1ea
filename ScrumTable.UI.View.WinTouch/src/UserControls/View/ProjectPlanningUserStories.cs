using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.View;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// The product backlog ranked as must, should and could have, and the unranked stories: a
    /// story dropped on a column gets a stack rank in that column's range.
    /// </summary>
    public class ProjectPlanningUserStories : ScrumUserControl
    {
        private readonly Grid _columns = new Grid();

        public ProjectPlanningUserStories()
        {
            Content = _columns;
            Loaded += (sender, e) => CreateColumns();
        }

        [Dependency]
        public ProjectPlanningUserStoriesViewModel Model
        {
            get { return (ProjectPlanningUserStoriesViewModel)ViewModel; }
            set { ViewModel = value; }
        }

        private void CreateColumns()
        {
            _columns.Children.Clear();
            _columns.ColumnDefinitions.Clear();
            if (Model == null || Model.ScrumData.CurrentProject == null)
            {
                return;
            }
            AddColumn("Must", "UserStoriesMust", Model.RangeMust);
            AddColumn("Should", "UserStoriesShould", Model.RangeShould);
            AddColumn("Could", "UserStoriesCould", Model.RangeCould);
            AddColumn("Not ranked", "UserStoriesNone", Model.RangeNull);
        }

        /// <summary>
        /// A column lists the stories of the view model's property, read again whenever the view
        /// model announces a change of it.
        /// </summary>
        private void AddColumn(string title, string storiesProperty, Range range)
        {
            _columns.ColumnDefinitions.Add(new ColumnDefinition());
            var list = new SurfaceDragDropListBox { DisplayMemberPath = "Name", AllowDrop = true, CanDragDrop = item => item is IScrumItemViewModel<DomainBase> ? CanDropResult.CanDrop : CanDropResult.None };
            BindingUtil.BindSourcePath(list, ItemsControl.ItemsSourceProperty, storiesProperty, Model);
            SurfaceDragDrop.AddDropHandler(list, (sender, e) =>
            {
                var story = e.Cursor.Data as IScrumItemViewModel<DomainBase>;
                if (story == null)
                {
                    return;
                }
                // A story dropped on the unranked column loses its ranking.
                if (range.IsNullRange)
                {
                    story.Ranking = null;
                }
                else
                {
                    Model.SetStackRank(story, Model.GetNewStackStackInRange(range), range.Min, range.Max);
                }
            });
            var column = new DockPanel();
            var header = new Label { Content = title, FontWeight = FontWeights.Bold };
            DockPanel.SetDock(header, Dock.Top);
            column.Children.Add(header);
            column.Children.Add(list);
            Grid.SetColumn(column, _columns.ColumnDefinitions.Count - 1);
            _columns.Children.Add(column);
        }
    }
}
