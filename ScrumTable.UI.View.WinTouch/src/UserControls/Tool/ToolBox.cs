/*
 * Fills a wrap panel with one button per tool. Clicking a button resolves the tool from the
 * injected Unity container and opens it as a scattered item in the middle of the AppScreen; the
 * last button turns that screen instead. Container must be injected before any button is clicked,
 * because the handlers read it only then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ScrumTable.UI.View.WinTouch.UserControls.View;
using ScrumTable.UI.ViewModel.Tools;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The tools that can be opened on the table: search, reports, the undo history, the member
    /// filter and the team, the about box, and turning the table view.
    /// </summary>
    public class ToolBox : ScrumUserControl
    {
        private readonly WrapPanel _tools = new WrapPanel();

        public ToolBox()
        {
            Content = _tools;
            AddTool("Search", () => Open(Container.Resolve<SearchScreen>()));
            AddTool("Report", () => Open(Container.Resolve<ReportControl>()));
            AddTool("History", () => Open(Container.Resolve<UndoRedoHistory>()));
            AddTool("Filter", () => Open(Container.Resolve<FilterBox>()));
            AddTool("Team", () => Open(Container.Resolve<TeamMemberSelector>()));
            AddTool("About", () => Open(Container.Resolve<AboutDialog>()));
            AddTool("Rotate", () => Container.Resolve<AppScreen>().Rotate());
        }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ViewModelTool Model
        {
            get { return (ViewModelTool)ViewModel; }
            set { ViewModel = value; }
        }

        private void AddTool(string name, Action open)
        {
            var button = new ToolButton { Content = name };
            button.Click += (sender, e) => open();
            _tools.Children.Add(button);
        }

        private void Open(ScrumUserControl tool)
        {
            AppScreen screen = Container.Resolve<AppScreen>();
            // The screen's centre in its own coordinates is converted by PointToScreen before it
            // is passed as the position. For example, a screen 1920 wide and 1080 high places the
            // tool at its own point (960, 540).
            screen.AddScatteredItem(tool, screen.PointToScreen(new Point(screen.Width / 2, screen.Height / 2)), true, true, null, true);
        }
    }
}
