using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
    /// <summary>
    /// The menu of the meetings above the screens: each meeting leads to its first screen, and
    /// the screens of a meeting are shown side by side.
    /// </summary>
    public class RingMenu : ScrumUserControl, IMenu
    {
        private readonly List<MenuEntry> _entries = new List<MenuEntry>
        {
            new MenuEntry("Scrum Map", NavigationTarget.ScrumMap),
            new MenuEntry("Project Planning", NavigationTarget.ProjectPlanningUserStories,
                new MenuEntry("User Stories", NavigationTarget.ProjectPlanningUserStories),
                new MenuEntry("Planning Poker", NavigationTarget.ProjectPlanningScrumPoker),
                new MenuEntry("Iterations", NavigationTarget.ProjectPlanningIterations)),
            new MenuEntry("Sprint Planning", NavigationTarget.SprintPlanningTask,
                new MenuEntry("Tasks", NavigationTarget.SprintPlanningTask)),
            new MenuEntry("Daily Scrum", NavigationTarget.DailyScrumIndividualReport,
                new MenuEntry("Individual Report", NavigationTarget.DailyScrumIndividualReport),
                new MenuEntry("Task Board", NavigationTarget.DailyScrumTaskBoard),
                new MenuEntry("Story Board", NavigationTarget.DailyScrumStoryBoard),
                new MenuEntry("Board", NavigationTarget.DailyScrumBoard)),
            new MenuEntry("Account", NavigationTarget.RegisterView,
                new MenuEntry("Account", NavigationTarget.RegisterView)),
            new MenuEntry("Settings", NavigationTarget.ProjectConfig,
                new MenuEntry("Project", NavigationTarget.ProjectConfig),
                new MenuEntry("Team Members", NavigationTarget.TeamMemberSettings),
                new MenuEntry("Settings", NavigationTarget.SettingConfig))
        };

        public RingMenu()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            foreach (MenuEntry entry in _entries)
            {
                entry.Parent = this;
                MenuEntry target = entry;
                var button = new SurfaceButton { Content = entry.Name, Margin = new Thickness(5) };
                button.Click += (sender, e) => Open(target);
                panel.Children.Add(button);
            }
            Content = panel;
        }

        [Dependency]
        public ScrumController NaviController { get; set; }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        public IList<MenuEntry> Entries
        {
            get { return _entries; }
        }

        /// <summary>
        /// The meeting that leads to the target; null for the scrum map and other screens no
        /// meeting holds.
        /// </summary>
        public MenuEntry GetMeetingEntry(NavigationTarget target)
        {
            return _entries.FirstOrDefault(entry => entry.Children.Count > 0 && entry.Leads(target));
        }

        public void Open(MenuEntry entry)
        {
            // Until a connection has made a project current only the account screen opens; the
            // others read the project's data.
            if (ScrumData.CurrentProject == null && entry.NavigatonTarget != NavigationTarget.RegisterView)
            {
                return;
            }
            NaviController.GoTo(entry.NavigatonTarget);
        }
    }
}
