/*
 * Builds a daily scrum board at runtime: a header row with one caption per state, an optional bug
 * row, and a list of story rows where each row shows the story card followed by one cell per
 * state. Unity injects the container and the view model, and setting Config stores it on the model
 * and then builds the board, so the model must be injected first. Whether a story is expanded is
 * kept in each story view model's IsExpaned flag, and the bug row's flag lives on its
 * BoardBugControl. The checkbox sets all of these flags at once, selecting a story or the header
 * toggles one, and a button adds a new story to the current iteration.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ScrumTable.BL.DM.DataManagement;
using System.Windows.Media;
using Unity;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.View;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.UI.View.Util;


namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// Interaction logic for StackedDailyScrumStoryBoard.xaml
    /// </summary>
    public partial class StackedDailyScrumStoryBoard : ScrumUserControl
    {
        /// <summary>
        /// Set by Unity through the Container setter, which also prepares the two report panes.
        /// </summary>
        private IUnityContainer _container;

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                // The report panes come from the XAML; their view models come from the container
                // and keep the chosen report under the pane's name.
                foreach (var report in new[] { Report1, Report2 })
                {
                    // Injection runs on the existing pane before its Model is read on the next
                    // line.
                    value.BuildUp(report);
                    report.Model.Name = report.Name;
                }
            }
        }

        [Dependency]
        public StackedDailyScrumStoryBoardViewModel Model
        {
            // There is no separate field; the model is stored in the base class's ViewModel.
            get { return (StackedDailyScrumStoryBoardViewModel)ViewModel; }
            set { ViewModel = value; }
        }

        public TargetConfig Config 
        {
            get { return Model.Config; }
            set 
            {
                Model.Config = value;
                // The board is built from the model's states here, and with Model still null
                // CreateBoard does nothing.
                CreateBoard(); 
            }
        }

        public static double LengthFirstColumn
        {
            get
            {
                 // Resolved through the main window's container on each read, so the main window
                 // must implement IAppScreen; a configured X of 200 gives a width of 280.
                 return ((IAppScreen)System.Windows.Application.Current.MainWindow).Container.Resolve<ConfigManager>().Config.ControlSize.X + 80;
            }
        }

        public StackedDailyScrumStoryBoard()
        {
            InitializeComponent();
            // The header's first column matches the card width, so the state captions line up over
            // the cells.
            this.FirstColumn.Width =  new GridLength(LengthFirstColumn);
        }

        private void CreateBoard()
        {
                if (Model == null)
                    return;
                // When bugs are not treated as user stories, the bug row is collapsed to zero
                // height and its list is removed.
                if (ConfigManager.Config.IsBugUserStory == false)
                {
                    BugRow.MaxHeight = 0;
                    RootGrid.Children.Remove(BugList);
                }
                else
                {
                    // The bug row shows the iteration's bugs by state.
                    BugList.Items.Add(new BoardBugControl());
                }
                // Each story row holds the story's card, then its tasks and bugs in one cell per
                // state; the cells are expanded with the story.
                var row = new FrameworkElementFactory(typeof(DockPanel));
                var card = new FrameworkElementFactory(typeof(ScrumItemControl));
                card.SetValue(WidthProperty, LengthFirstColumn);
                card.SetValue(DockPanel.DockProperty, Dock.Left);
                row.AppendChild(card);
                var cells = new FrameworkElementFactory(typeof(UniformGrid));
                // With one row, UniformGrid gives each state cell an equal share of the width,
                // which matches the star columns added to TitleGrid.
                cells.SetValue(UniformGrid.RowsProperty, 1);
                row.AppendChild(cells);
                // The template is made of factories, so every story item gets its own card and its
                // own cells.
                StoriesList.ItemTemplate = new DataTemplate { VisualTree = row };
                // Indexes the TitleGrid column for each caption, counting from 0 in the order of
                // Model.States.
                int column = 0;
                foreach (var state in Model.States)
                {
                    this.TitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Label Captionhalter = new Label();
                    Captionhalter.Style = Application.Current.Resources["DescriptionLabel"] as Style;
                    Captionhalter.AllowDrop = false;
                    // Captions take no hit tests, so touches pass through to the content below
                    // them.
                    Captionhalter.IsHitTestVisible = false;
                    Captionhalter.HorizontalContentAlignment = HorizontalAlignment.Center;
                    Captionhalter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Captionhalter.VerticalAlignment = VerticalAlignment.Center;
                    Captionhalter.Content = state.Name;
                    Captionhalter.BorderBrush = Brushes.Black;
                    Captionhalter.BorderThickness = new Thickness(0, 0, 1, 0);
                    Grid.SetColumn(Captionhalter, column);
                    Panel.SetZIndex(Captionhalter, 1);
                    this.TitleGrid.Children.Add(Captionhalter);

                    var cell = new FrameworkElementFactory(typeof(StackedUserStoryControl));
                    // The state rides on Tag and is copied to StoryState once the cell has loaded.
                    cell.SetValue(TagProperty, state);
                    // The binding resolves against the row's story view model, so each cell
                    // follows its story's expansion.
                    cell.SetBinding(StackedUserStoryControl.IsExpanedProperty, new Binding("IsExpaned"));
                    cell.AddHandler(LoadedEvent, new RoutedEventHandler(OnStoryCellLoaded));
                    cells.AppendChild(cell);

                    column++;
                }
        }

        private static void OnStoryCellLoaded(object sender, RoutedEventArgs e)
        {
            var cell = (StackedUserStoryControl)sender;
            cell.StoryState = (ScrumState)cell.Tag;
        }

        protected override void ReleaseManagedResources()
        {
            // The report panes are disposed before the base class releases its own resources.
            Report1.Dispose();
            Report2.Dispose();
            base.ReleaseManagedResources();
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            foreach (var story in Model.UserStoriesAsViewModel)
            {
                // Every story is set to the checkbox's state rather than toggled.
                story.IsExpaned = this.CheckBox.IsChecked.Value;
            }
            // A BoardBugControl exists only when the bug row is shown.
            if (this.FindVisualChild<BoardBugControl>() != null)
            {

                this.FindVisualChild<BoardBugControl>().IsExpaned = this.CheckBox.IsChecked.Value;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a story flips its expansion.
            if (StoriesList.SelectedItem != null)
            {
                ((UserStoryViewModel)StoriesList.SelectedItem).IsExpaned = !((UserStoryViewModel)StoriesList.SelectedItem).IsExpaned;
            }
        }

        private void OnSelectionChangedHeader(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that adds an item toggles the bug row.
            if (e.AddedItems.Count > 0)
            {
                var child = this.FindVisualChild<BoardBugControl>();
                if (child != null)
                {
                    child.IsExpaned = !child.IsExpaned;
                }
            }
        }

        private void OnAddStoryClick(object sender, RoutedEventArgs e)
        {
            // The new story is added to the current iteration before its control is created.
            var story = Model.ScrumData.CurrentIteration.Stories.AddNew();
            // The back side of the new story is shown as a scattered item placed at the button's
            // top-left screen point.
            UserStoryControlBack control = new UserStoryControlBack()
            {
                DataContext = new UserStoryViewModel(story)
            };
            ((AppScreen)System.Windows.Application.Current.MainWindow).AddScatteredItem(control, ((Button)sender).PointToScreen(new Point(0, 0)), true);
        }
    }
}
