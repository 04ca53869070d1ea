/*
 * Builds a board row for bugs with one StackedBugControl per state of the daily scrum task board
 * configuration, each in its own grid column. The scrum data is resolved from the main window's
 * Unity container. The control is its own data context, so the children bind to its IsExpaned
 * property. States that the current project's bug type does not map still get a column but are
 * collapsed. The add button creates a bug in the current iteration and opens its back side as a
 * scattered item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Unity;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    public partial class BoardBugControl
    {
        private readonly ScrumViewModelData _scrumData;
        public static readonly DependencyProperty IsExpanedProperty = DependencyProperty.Register("IsExpaned", typeof(bool), typeof(BoardBugControl), new UIPropertyMetadata(false));

        public bool IsExpaned
        {
            get { return (bool)GetValue(IsExpanedProperty); }
            set { SetValue(IsExpanedProperty, value); }
        }

        public BoardBugControl()
        {
            // The main window must implement IAppScreen, or this cast throws.
            _scrumData = UnityContainerUtil.Resolve<ScrumViewModelData>(((IAppScreen)Application.Current.MainWindow).Container);
            DataContext = this;
            InitializeComponent();
            FirstColumn.Width = new GridLength(View.StackedDailyScrumStoryBoard.LengthFirstColumn);
            CreateDynamicPart();
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        private void CreateDynamicPart()
        {
            // State columns start at index 1, so index 0 is never filled here.
            var column = 1;
            foreach (var state in States)
            {
                Grid.ColumnDefinitions.Add(new ColumnDefinition());
                // Every child gets the total state count, hidden states included, and States is
                // enumerated again for each child.
                var child = new StackedBugControl
                                { 
                                    NumbersOfOtherControls = States.Count(),
                                    Margin = new Thickness(5, 0, 5, 0),
                                    HorizontalAlignment = HorizontalAlignment.Stretch, 
                                    HorizontalContentAlignment = HorizontalAlignment.Stretch, 
                                    Background = Resources["ItemBrush"] as Brush
                                };
                Grid.SetColumn(child, column);
                // Ties each child's expansion state to this control's IsExpaned.
                BindingUtil.BindSourcePath(child, StackedBugControl.IsExpanedProperty, "IsExpaned", DataContext);
                
                child.DataContext = DataContext;
                child.BugState = state;
                // A collapsed child still keeps its column, so each state has the same column
                // index whether or not it is shown.
                if (!_scrumData.CurrentProject.Types.BugType.StateMappings.Contains(state))
                {
                    child.Visibility = Visibility.Collapsed;
                }
                Grid.Children.Add(child);
                column++;
            }
        }

        public IEnumerable<ScrumState> States
        {
            get
            {
                // The states are computed again from the element configuration on every access.
                var targetConfig = ElementManager.GetTargetConfig(NavigationTarget.DailyScrumTaskBoard.ToString());
                return ElementManager.GetStates(targetConfig);
            }
        }

        private void OnAddBugClick(object sender, RoutedEventArgs e)
        {
            // Without a current iteration, the click does nothing.
            if (_scrumData.CurrentIteration != null)
            {
                var bug = _scrumData.CurrentIteration.Bugs.AddNew();
                // The new bug's back side opens at the button's top-left corner in screen
                // coordinates.
                var ctrl = new BugControlBack {DataContext = new BugViewModel(bug)};
                ((AppScreen)Application.Current.MainWindow).AddScatteredItem((ScrumUserControl)ctrl, ((SurfaceButton)sender).PointToScreen(new Point(0.0, 0.0)), true);
            }
        }
    }
}
