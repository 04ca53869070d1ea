using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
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
            AddColumn("Must", Model.UserStoriesMust, Model.RangeMust);
            AddColumn("Should", Model.UserStoriesShould, Model.RangeShould);
            AddColumn("Could", Model.UserStoriesCould, Model.RangeCould);
            AddColumn("Not ranked", Model.UserStoriesNone, Model.RangeNull);
        }

        private void AddColumn(string title, ObservableCollection<IScrumItemViewModel<DomainBase>> stories, Range range)
        {
            _columns.ColumnDefinitions.Add(new ColumnDefinition());
            var list = new SurfaceDragDropListBox { ItemsSource = stories, DisplayMemberPath = "Name", AllowDrop = true, CanDragDrop = item => item is IScrumItemViewModel<DomainBase> ? CanDropResult.CanDrop : CanDropResult.None };
            SurfaceDragDrop.AddDropHandler(list, (sender, e) =>
            {
                var story = e.Cursor.Data as IScrumItemViewModel<DomainBase>;
                if (story != null)
                {
                    Model.SetStackRank(story, range.IsNullRange ? 0 : Model.GetNewStackStackInRange(range), range.Min, range.Max);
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
