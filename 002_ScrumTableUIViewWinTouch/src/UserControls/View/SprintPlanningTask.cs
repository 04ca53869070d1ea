using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// The stories of the current sprint with their tasks; a task is added to a story with its
    /// button and named on the story's card.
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
                add.Click += (sender, e) => { current.Tasks.AddNew().Name = "New task"; Show(); };
                var tasks = new ListBox { ItemsSource = story.Tasks.ToList(), DisplayMemberPath = "Name" };
                var panel = new StackPanel();
                panel.Children.Add(new Label { Content = story.Name, FontWeight = FontWeights.Bold });
                panel.Children.Add(tasks);
                panel.Children.Add(add);
                _stories.Children.Add(new GroupBox { Content = panel, Margin = new Thickness(5) });
            }
        }
    }
}
