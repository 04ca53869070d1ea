/*
 * Shows one cell of a story board: the tasks and bugs of one user story that are in one state and
 * pass the current filter. Init rebuilds the cell whenever the story, the state, the expanded
 * flag, the filter or relevant domain data change. When expanded it fills PlacedControls with view
 * models, and when collapsed it draws bug severity icons and a bar of summed hours into Grid. The
 * constructor subscribes to the shared ScrumViewModelData's element and collection events and its
 * Filter property, and ReleaseManagedResources removes those subscriptions. Dropping a task, bug
 * or story onto the cell moves it into the cell's state, and a task or bug is re-parented to this
 * story if needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Surface.Presentation;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Unity;
using ScrumTable.UI.View.Controls;
using ScrumTable.UI.View.CustomControl;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Extension;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// Interaktionslogik für StackedUserStoryControl.xaml
    /// </summary>
    public partial class StackedUserStoryControl : ScrumUserControl, IDropUserControl
    {
        /// <summary>
        /// State shown by this cell. Assigning it through StoryState triggers Init.
        /// </summary>
        private ScrumState _storyState;

        /// <summary>
        /// Cap for the collapsed hour bar. Larger sums are clamped to it, which fills the bar.
        /// </summary>
        private const double MaxHours = 100;

        #region DependencyProperty

        /// <summary>
        /// Defaults to true, so a new cell starts expanded. Any change runs Init through
        /// OnIsExpandedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpanedProperty =
            DependencyProperty.Register("IsExpaned", typeof(bool), typeof(StackedUserStoryControl), new
                UIPropertyMetadata(true, OnIsExpandedChanged));

        /// <summary>
        /// Registered without a change callback. Init runs from the CLR setter, which the
        /// DataContextChanged handler uses.
        /// </summary>
        public static readonly DependencyProperty UserStoryProperty =
            DependencyProperty.Register("StackedUserStory", typeof(UserStoryViewModel), typeof(StackedUserStoryControl), new
                UIPropertyMetadata(null));

        #endregion

        #region Property

        /// <summary>
        /// Items shown when expanded. CreateChilds merges new items into this collection and sorts
        /// it.
        /// </summary>
        public ObservableCollection<IScrumItemViewModel<DomainBase>> PlacedControls { get; set; }

        public int NumbersOfOtherControls { get; set; }

        public bool IsExpaned
        {
            get { return (bool)GetValue(IsExpanedProperty); }
            set { SetValue(IsExpanedProperty, value); }
        }

        public UserStoryViewModel StackedUserStory
        {
            get { return (UserStoryViewModel)GetValue(UserStoryProperty); }
            set
            {
                SetValue(UserStoryProperty, value);
                Init();
            }
        }

        public ScrumState StoryState
        {
            get { return _storyState; }
            set
            {
                _storyState = value;
                Init();
            }
        }

        #endregion

        public StackedUserStoryControl()
        {
            // The handler copies a UserStoryViewModel data context into StackedUserStory, or sets
            // it to null otherwise.
            DataContextChanged += OnStackedUserStoryControlDataContextChanged;
            PlacedControls = new ObservableCollection<IScrumItemViewModel<DomainBase>>();

            Loaded += OnUserStoryControlLoaded;
            InitializeComponent();

            // Requires the main window to be an AppScreen, because the cast throws otherwise.
            var scrumContext = UnityContainerUtil.Resolve<ScrumViewModelData>(((AppScreen)Application.Current.MainWindow).Container);
            scrumContext.DataContext.ElementChanged += OnContextElementChanged;
            scrumContext.DataContext.CollectionChanged += OnContextCollectionChanged;
            // Held weakly: the shared data outlives the story board and its cells.
            PropertyChangedEventManager.AddHandler(scrumContext, OnScrumDataFilterChanged, "Filter");
        }

        private static void OnIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((StackedUserStoryControl)sender).Init();
        }

        private void Init()
        {
            // Grid comes from the XAML and is null until InitializeComponent has run. Until then,
            // property setters that call Init do nothing.
            if (Grid == null)
            {
                return;
            }

            // Previous content is discarded on every call. Cross stays hidden unless
            // CreateTaskChildsSmall shows it again.
            Grid.Children.Clear();
            Cross.Visibility = Visibility.Hidden;

            if (StackedUserStory != null)
            {
                // Highlights the cell whose state equals the story's own state with a translucent
                // AliceBlue background.
                if (StackedUserStory.State == StoryState)
                {
                    Grid.Background = new SolidColorBrush(Colors.AliceBlue) { Opacity = 0.7 };
                }
                else
                {
                    Grid.Background = Brushes.Transparent;
                }


                var scrumData = UnityContainerUtil.Resolve<ScrumViewModelData>(((AppScreen)Application.Current.MainWindow).Container);

                // Fresh view models are built on each call. Only items in this cell's state that
                // pass the current filter are kept.
                var taskViewModels =
                    StackedUserStory.Tasks.Where(x => (x.State == StoryState) && scrumData.ContainsFilter(x)).Select(
                        x => new TaskViewModel(x)).ToList();

                var bugsViewModels =
                    StackedUserStory.Bugs.Where(x => (x.State == StoryState) && scrumData.ContainsFilter(x)).Select(
                        x => new BugViewModel(x)).ToList();

                // Merges tasks and bugs into one sequence of the shared interface type, with tasks
                // first.
                var scrumItemViewModels = taskViewModels.Union(bugsViewModels.Cast<IScrumItemViewModel<DomainBase>>());

                // Expanded cells show the item container. Collapsed cells hide it and draw a
                // compact summary into Grid instead.
                if (IsExpaned)
                {
                    ItemContainerControl.Visibility = Visibility.Visible;
                    CreateChilds(scrumItemViewModels.ToList());
                }
                else
                {
                    ItemContainerControl.Visibility = Visibility.Collapsed;
                    CreateBugsChildsSmall(bugsViewModels);
                    CreateTaskChildsSmall(taskViewModels);
                }
            }
        }

        /// <summary>
        /// Creates the small Bugs controls.
        /// </summary>
        /// <param name="bugs">The bug view models.</param>
        private void CreateBugsChildsSmall(IEnumerable<BugViewModel> bugs)
        {
            // Bugs appear as one horizontal row of 24x24 icons, each labelled with its severity
            // index.
            var bugpanel = new StackPanel { Orientation = Orientation.Horizontal };

            foreach (var bug in bugs)
            {
                bugpanel.Children.Add(new Label
                                          {
                                              Background = (Brush)System.Windows.Application.Current.Resources["IconBug"],
                                              Content = bug.SeverityIndex,
                                              Foreground = Brushes.Black,
                                              FontWeight = FontWeights.Bold,
                                              FontSize = 16,
                                              HorizontalContentAlignment = HorizontalAlignment.Center,
                                              VerticalContentAlignment = VerticalAlignment.Center,
                                              HorizontalAlignment = HorizontalAlignment.Center,
                                              VerticalAlignment = VerticalAlignment.Center,
                                              Width = 24,
                                              Height = 24,
                                              Padding = new Thickness(0)
                                          });
            }

            // The bug row is added to Grid before the hour bar.
            Grid.Children.Add(bugpanel);
        }

        /// <summary>
        /// Creates the small Tasks controls.
        /// </summary>
        /// <param name="tasks">The task view models.</param>
        private void CreateTaskChildsSmall(IEnumerable<TaskViewModel> tasks)
        {
            double hours = 0;

            Brush stroke;

            // A closed state sums completed work and draws it in green. Any other state sums
            // remaining work in red. Missing values count as 0.
            if (ElementManager.IsClosedState(_storyState))
            {
                hours = Math.Min(MaxHours, (tasks.Sum(p => p.CompletedWork.GetValueOrDefault(0))));
                stroke = (Brush)Grid.Resources["ColorGreen"];
            }
            else
            {
                hours = Math.Min(MaxHours, (tasks.Sum(p => p.RemainingWork.GetValueOrDefault(0))));
                stroke = (Brush)Grid.Resources["ColorRed"];
            }

            var grid = new Grid();

            // For 25 hours the columns get 0.25* and 0.75*. The rectangle sits in column 0, so it
            // fills a quarter of the width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(hours / MaxHours, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - (hours / MaxHours), GridUnitType.Star) });

            var rectangle = new Rectangle()
            {
                Opacity = 0.8,
                Fill = stroke,
                Stroke = Brushes.Black,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 5, 0, 5)
            };

            grid.Children.Add(rectangle);

            // Shows the cross when the clamped total is within 0.1 of the cap. For example, 120
            // hours clamps to 100 and shows it, while 99.8 does not.
            if (Math.Abs(hours - MaxHours) < 0.1)
            {
                Cross.Visibility = Visibility.Visible;
            }

            Grid.Children.Add(grid);
        }


        /// <summary>
        /// Creates the childs.
        /// </summary>
        /// <param name="items">The scrum item view models.</param>
        private void CreateChilds(IList<IScrumItemViewModel<DomainBase>> items)
        {
            // Updates the bound collection itself rather than replacing it, then orders it by each
            // item's Sorting value.
            PlacedControls.UnionToLeft(items);

            PlacedControls.Sort(x => x.Sorting);
        }

        protected override void ReleaseManagedResources()
        {
            // Removes exactly the handlers the constructor added. Without this, the shared
            // context's events would keep referencing this control.
            var scrumContext = UnityContainerUtil.Resolve<ScrumViewModelData>(((AppScreen)Application.Current.MainWindow).Container);
            scrumContext.DataContext.ElementChanged -= OnContextElementChanged;
            scrumContext.DataContext.CollectionChanged -= OnContextCollectionChanged;
            PropertyChangedEventManager.RemoveHandler(scrumContext, OnScrumDataFilterChanged, "Filter");

            base.ReleaseManagedResources();
        }

        private void CollectionChanged(DomainCollectionChangedEventArgs childEvent)
        {
            // Rebuilds only when the changed collection is this story's tasks or bugs.
            // Nothing happens while no StackedUserStory is set.
            if (StackedUserStory != null && (childEvent.Owner == StackedUserStory.Tasks || childEvent.Owner == StackedUserStory.Bugs))
            {
                Init();
            }
        }

        private void BringItemToFront(object sender)
        {
            // Every item in the animated wrap panel is reset to Z-index 0. The item sharing the
            // pressed element's DataContext is raised to 999, so it draws on top.
            var wrapPanel = ViewElementUtils.FindVisualChild<WrapPanelAnimated>(ItemContainerControl);
            var childpanel = (FrameworkElement)sender;

            foreach (FrameworkElement item in wrapPanel.Children)
            {
                Panel.SetZIndex(item, 0);
                if (item.DataContext == childpanel.DataContext)
                {
                    item.SetValue(Panel.ZIndexProperty, 999);
                }
            }
        }

        #region EventHandling

        private void OnUserStoryControlLoaded(object sender, RoutedEventArgs e)
        {
            InitializeComponent();
            // Matches the item container to the control's width as laid out at load time.
            ItemContainerControl.Width = ActualWidth;
            // Unsubscribes so this setup runs only on the first load.
            Loaded -= OnUserStoryControlLoaded;
            Init();
        }

        private void OnContextCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            // For a batched event, each child event is checked separately, so Init can run more
            // than once per batch.
            if (e is MultipleDomainCollectionChangedEventArgs)
            {
                var collectionChanged = ((MultipleDomainCollectionChangedEventArgs)e);
                foreach (var item in collectionChanged.Children)
                {
                    CollectionChanged(item);
                }
            }
            else
            {
                CollectionChanged(e);
            }
        }

        private void OnStackedUserStoryControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context, including null, clears the story. The setter runs Init in
            // both cases.
            if (DataContext is UserStoryViewModel)
            {
                StackedUserStory = ((UserStoryViewModel)DataContext);
            }
            else
            {
                StackedUserStory = null;
            }
        }

        /// <summary>
        /// Called when [drop].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SurfaceDragDropEventArgs"/> instance containing the event data.</param>
        private void OnDrop(object sender, SurfaceDragDropEventArgs e)
        {
            // Only a CanDrop result is accepted. The item keeps its current state otherwise.
            if (CanDrop(e.Cursor.Data) != CanDropResult.CanDrop)
            {
                return;
            }

            // The state change and the re-parenting share one undo action named after the task, so
            // a single undo reverts both.
            if (e.Cursor.Data is TaskViewModel)
            {
                var task = e.Cursor.Data as TaskViewModel;

                using (task.Original.Context.UndoManager.CaptureUndoRedoAction(task.Name))
                {
                    task.State = StoryState;

                    // Re-parents only when the task belongs to a different story. Otherwise only
                    // its state changes.
                    if (StackedUserStory.Original.Id != task.Original.Parent.Id)
                    {
                        StackedUserStory.Tasks.Add(task.Original);
                    }
                }
            }

            // Checked separately from the task branch. A bug is re-parented to this story in the
            // same way a task is.
            if (e.Cursor.Data is BugViewModel)
            {
                var bug = e.Cursor.Data as BugViewModel;

                using (bug.Original.Context.UndoManager.CaptureUndoRedoAction(bug.Name))
                {
                    bug.State = StoryState;

                    if (StackedUserStory.Original.Id != bug.Original.Parent.Id)
                    {
                        StackedUserStory.Bugs.Add(bug.Original);
                    }
                }
            }
            else if (e.Cursor.Data is UserStoryViewModel)
            {
                ((UserStoryViewModel)e.Cursor.Data).State = StoryState;
            }

            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// A new filter changes which tasks and bugs pass ContainsFilter. A story closed with its
        /// connection has nothing to show again.
        /// </summary>
        private void OnScrumDataFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (StackedUserStory != null && !StackedUserStory.Original.IsDisposed)
            {
                Init();
            }
        }

        private void OnContextElementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var domainArgs = e as DomainChangedEventArgs;

            // Only domain change events are handled, and only while a story is bound.
            if (domainArgs == null || StackedUserStory == null)
            {
                return;
            }

            // The first lookup passes false. Only if it fails is the lookup with true tried, and
            // that one also reacts to Severity changes.
            if (domainArgs.ContainsElementId(StackedUserStory.Id, false))
            {
                if (domainArgs.ContainsPropertyNames("CompletedWork", "RemainingWork", "State", "Priority"))
                {
                    Init();
                }
            }
            else if (domainArgs.ContainsElementId(StackedUserStory.Id, true))
            {
                if (domainArgs.ContainsPropertyNames("CompletedWork", "RemainingWork", "State", "Priority", "Severity"))
                {
                    Init();
                }
            }
        }

        private void OnItemControlTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Marking the press as handled stops it from reaching ancestor elements.
            e.Handled = true;
        }

        private void OnItemControlMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Both the mouse and touch preview handlers raise the pressed item before the press
        /// reaches it.
        /// </summary>
        private void OnItemPreviewDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BringItemToFront(sender);
        }

        private void OnItemPreviewDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            BringItemToFront(sender);
        }

        #endregion

        #region IDropable Members

        /// <summary>
        /// Gets a value indicating whether the icon is shown with a background.
        /// </summary>
        public bool ShowIconWithbackground
        {
            // Always true for this control.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the root control.
        /// </summary>
        /// <value>The root control.</value>
        public FrameworkElement GetRootControl
        {
            get
            {
                // The cell's Grid serves as the root control for drops.
                return Grid;
            }
        }

        /// <summary>
        /// Checks whether the given object can be dropped onto this control.
        /// </summary>
        public CanDropResult CanDrop(object objectToDrop)
        {
            // The three results are combined with bitwise OR. OnDrop proceeds only when the
            // combination equals CanDrop exactly.
            return BugViewModel.CanChangeState(objectToDrop, StoryState) |
                   UserStoryViewModel.CanChangeState(objectToDrop, StoryState) |
                   TaskViewModel.CanChangeState(objectToDrop, StoryState);
        }

        #endregion
    }
}
