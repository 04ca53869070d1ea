/*
 * Hosts a single screen at a time inside ControlPlace and swaps it when a tool button is pressed.
 * Each switch goes through SetControl, which disposes the current children, saves the choice
 * through the config manager, and resolves the new control from the Unity container. Boards and
 * reports are configured according to their type. The other buttons open floating tools (team
 * member selector, filter, undo history) on the AppScreen, centred over this grid. The remaining
 * buttons run undo, redo, logout or navigation on the shared view-model data.
 */
using System;
using System.Windows;
using Unity;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.View.WinTouch.UserControls.View;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// Interaction logic for ScreenGrid.xaml
    /// </summary>
    public partial class ScreenGrid : ScrumUserControl
    {
        /// <summary>
        /// Backs HideInfo below; its default is false until XAML or code sets it.
        /// </summary>
        public static readonly DependencyProperty HideInfoProperty =
            DependencyProperty.Register("HideInfo", typeof(bool), typeof(ScreenGrid),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// Holds the type last passed to SetControl; it becomes null after OnClose.
        /// </summary>
        private Type _lastUsedScreenType;

        /// <summary>
        /// Used as the key when SetControl saves screen settings through AddScreenSettings.
        /// </summary>
        public string Screen { get; set; }
        /// <summary>
        /// OnReportClick passes this as the report name given to a ReportControl.
        /// </summary>
        public string MultipleScreen { get; set; }

        [Dependency]
        public AppScreen MainScreen { get; set; }
        [Dependency]
        public IUnityContainer Container { get; set; }
        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        /// <summary>
        /// Added to the half width and half height in GetCentralPoint to move the spot where
        /// floating tools appear.
        /// </summary>
        public Point ScreenOffSet { get; set; }

        public bool HideInfo
        {
            get { return (bool)GetValue(HideInfoProperty); }
            set { SetValue(HideInfoProperty, value); }
        }

        public ScreenGrid()
        {
            ScreenOffSet = new Point();
            
            InitializeComponent();
            // Bindings in the XAML that have no explicit source resolve against this control's own
            // properties, such as HideInfo.
            DataContext = this;
        }

        protected override void ReleaseManagedResources()
        {
            // The hosted screen is disposed before the base class releases its own resources.
            DisposeChildren();

            base.ReleaseManagedResources();
        }

        private void DisposeChildren()
        {
            foreach (var child in ControlPlace.Children)
            {
                // Only children that implement IDisposable are disposed; Clear below detaches
                // every child either way.
                if (child is IDisposable)
                {
                    ((IDisposable)child).Dispose();
                }
            }

            ControlPlace.Children.Clear();
        }

        public void SetControl(Type type, string args = null)
        {
            // Runs before the new control is created, so the previous screen is released and
            // removed even if resolving the new one fails.
            DisposeChildren();

            _lastUsedScreenType = type;
            // Runs before the null check, so closing, where type is null, is also saved for this
            // Screen.
            ScrumData.ConfigManager.AddScreenSettings(Screen, type, args);

            if (_lastUsedScreenType != null)
            {
                if (_lastUsedScreenType == typeof(DynamicBoard))
                {
                    var dynamicBoard = (DynamicBoard)Container.Resolve(_lastUsedScreenType);
                    if (args != null)
                    {
                        // For a DynamicBoard, args names a target config; assigning Config makes
                        // the board build its state columns.
                        dynamicBoard.Config = ElementManager.GetTargetConfig(args);
                    }
                    ControlPlace.Children.Add(dynamicBoard);
                }
                else if (_lastUsedScreenType == typeof (ReportControl))
                {
                    var reportControl = (ReportControl) Container.Resolve(_lastUsedScreenType);
                    if (args != null)
                    {
                        // For reports, args becomes the report model's name.
                        reportControl.Model.Name = args;
                    }
                    ControlPlace.Children.Add(reportControl);
                }
                else if (_lastUsedScreenType == typeof(StackedDailyScrumStoryBoard))
                {
                    // As the main window builds it: setting Config builds the board's columns.
                    var storyBoard = (StackedDailyScrumStoryBoard)Container.Resolve(_lastUsedScreenType);
                    storyBoard.Config = ElementManager.GetTargetConfig(NavigationTarget.DailyScrumStoryBoard.ToString());
                    ControlPlace.Children.Add(storyBoard);
                }
                else
                {
                    // Any other type is added without using args, and the resolved object must be
                    // a UIElement or the cast throws.
                    ControlPlace.Children.Add((UIElement)Container.Resolve(_lastUsedScreenType));    
                }
            }
        }

        private void OnOpenProjectPlanningUserStories(object sender, RoutedEventArgs e)
        {
            ShowWindow(typeof(ProjectPlanningUserStories), sender);
        }

        private void OnOpenProjectPlanningIterations(object sender, RoutedEventArgs e)
        {
            ShowWindow(typeof(ProjectPlanningIterations), sender);
        }
        
        private void OnOpenSprintPlanningTask(object sender, RoutedEventArgs e)
        {
            ShowWindow(typeof(SprintPlanningTask), sender);
        }

        private void OnOpenStackedDailyScrumStoryBoard(object sender, RoutedEventArgs e)
        {
            ShowWindow(typeof(StackedDailyScrumStoryBoard), sender);
        }

        private void OnOpenStoryBoard(object sender, RoutedEventArgs e)
        {
            // The story board and the task board use the same DynamicBoard type and differ only in
            // the config name passed as args.
            ShowWindow(typeof(DynamicBoard), sender, NavigationTarget.DailyScrumStoryBoard.ToString());
        }

        private void OnOpenTaskBoard(object sender, RoutedEventArgs e)
        {
            ShowWindow(typeof(DynamicBoard), sender, NavigationTarget.DailyScrumTaskBoard.ToString());
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // A null type empties ControlPlace and saves the empty choice.
            ShowWindow(null, e);
        }

        private void ShowWindow(Type type, object sender, string args = null)
        {
            SetControl(type, args);
        }

        private void OnUndo(object sender, RoutedEventArgs e)
        {
            ScrumData.DataContext.UndoManager.Undo();
        }

        private void OnRedo(object sender, RoutedEventArgs e)
        {
            ScrumData.DataContext.UndoManager.Redo();
        }

        private void OnLogOut(object sender, RoutedEventArgs e)
        {
            ScrumData.Disconnect(true);
        }

        private void OnTeamMemberOpen(object sender, RoutedEventArgs e)
        {
            var teamMemberSelector = Container.Resolve<TeamMemberSelector>();
            teamMemberSelector.Width = 400;
            teamMemberSelector.Height = 200;
            // The selector is sized to 400 by 200 before being added as a floating item at the
            // grid's centre.
            Container.Resolve<AppScreen>().AddScatteredItem(teamMemberSelector, GetCentralPoint(), true, true, null, true, false, null, null);
        }

        private void OnGoToOverView(object sender, RoutedEventArgs e)
        {
            Container.Resolve<ScrumController>().GoTo(NavigationTarget.ProjectConfig);
        }

        private void OnFilter(object sender, RoutedEventArgs e)
        {
            var filterBox = Container.Resolve<FilterBox>();

            // Casts sender to SurfaceButton and passes the button's tooltip text to
            // AddScatteredItem, so this handler must be wired to a SurfaceButton that has a
            // tooltip.
            Container.Resolve<AppScreen>().AddScatteredItem(filterBox, GetCentralPoint(), true, false, ((SurfaceButton)sender).ToolTip.ToString(), true, false, null, null);
        }

        private void OnShowUndoRedoHistory(object sender, RoutedEventArgs e)
        {
            var undoRedoWindow = Container.Resolve<UndoRedoHistory>();
            Container.Resolve<AppScreen>().AddScatteredItem(undoRedoWindow, GetCentralPoint(), true, true, null, true, false, null, null);
        }

        private Point GetCentralPoint()
        {
            // Converts the local centre to screen coordinates. For example, Width 800, Height 600
            // and ScreenOffSet (10, 20) give the local point (410, 320) before PointToScreen.
            var point = PointToScreen(new Point(ScreenOffSet.X + Width / 2, ScreenOffSet.Y + Height / 2));

            return point;
        }

        private void OnReportClick(object sender, RoutedEventArgs e)
        {
            // Opens a ReportControl named by MultipleScreen.
            ShowWindow(typeof(ReportControl), sender, MultipleScreen);
        }
    }
}
