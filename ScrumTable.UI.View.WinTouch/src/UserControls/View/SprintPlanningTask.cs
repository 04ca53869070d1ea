using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// The stories of the current sprint with their tasks; a task is added to a story with its
    /// button and named on its back side.
    /// </summary>
    public class SprintPlanningTask : ScrumUserControl
    {
        private readonly StackPanel _stories = new StackPanel();

        public SprintPlanningTask()
        {
            Content = new ScrollViewer { Content = _stories };
            Loaded += (sender, e) => Show();
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        private void Show()
        {
            _stories.Children.Clear();
            Iteration sprint = (ScrumData == null) ? null : ScrumData.CurrentIteration;
            if (sprint == null)
            {
                return;
            }
            foreach (UserStory story in sprint.Stories.OrderBy(story => story.Ranking))
            {
                UserStory current = story;
                var add = new SurfaceButton { Content = "+ Task", HorizontalAlignment = HorizontalAlignment.Left };
                add.Click += (sender, e) =>
                {
                    // The new task opens on its back side, where it is named and estimated.
                    var back = new TaskControlBack { DataContext = new TaskViewModel(current.Tasks.AddNew()) };
                    ((AppScreen)Application.Current.MainWindow).AddScatteredItem(back, add.PointToScreen(new Point(0, 0)), true);
                    Show();
                };
                // The tasks show as cards, as on the boards; a card opens its back side.
                var tasks = new ItemsControl
                {
                    ItemsSource = story.Tasks.Select(task => new TaskViewModel(task)).ToList(),
                    ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ScrumItemControl)) }
                };
                var panel = new StackPanel();
                panel.Children.Add(new Label { Content = story.Name, FontWeight = FontWeights.Bold });
                panel.Children.Add(tasks);
                panel.Children.Add(add);
                _stories.Children.Add(new GroupBox { Content = panel, Margin = new Thickness(5) });
            }
        }
    }
}
