/*
 * Builds a bug column from the current sprint of the main window's data. Each change of BugState
 * or IsExpaned makes Show drop the old content and create a new panel of ScrumItemControl cards
 * for the sprint's bugs in that state. Collapsed, the panel holds the first bug and a count of the
 * rest; expanded, it holds every bug side by side. With no sprint or no state, the column is left
 * empty.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The bugs of the current sprint in one state: stacked on each other, or side by side when
    /// expanded.
    /// </summary>
    public class StackedBugControl : ContentControl
    {
        /// <summary>
        /// The change callback rebuilds the content, so setting IsExpaned in code or by binding
        /// switches the layout at once.
        /// </summary>
        public static readonly DependencyProperty IsExpanedProperty = DependencyProperty.Register("IsExpaned", typeof(bool), typeof(StackedBugControl), new PropertyMetadata(false, (sender, e) => ((StackedBugControl)sender).Show()));

        private ScrumState _bugState;

        public bool IsExpaned
        {
            get { return (bool)GetValue(IsExpanedProperty); }
            set { SetValue(IsExpanedProperty, value); }
        }

        /// <summary>The number of the other state columns beside this one.</summary>
        public int NumbersOfOtherControls { get; set; }

        public ScrumState BugState
        {
            get { return _bugState; }
            set
            {
                _bugState = value;
                Show();
            }
        }

        private void Show()
        {
            var screen = Application.Current.MainWindow as AppScreen;
            Iteration sprint = (screen == null || screen.ScrumData == null) ? null : screen.ScrumData.CurrentIteration;
            if (sprint == null || BugState == null)
            {
                Content = null;
                return;
            }
            // Example: five bugs in the state give one card and the text "+4" collapsed, and five
            // cards in a row expanded. No bugs give an empty panel.
            var bugs = sprint.Bugs.Where(bug => bug.State == BugState).Select(bug => new BugViewModel(bug)).ToList();
            var panel = new StackPanel { Orientation = IsExpaned ? Orientation.Horizontal : Orientation.Vertical };
            foreach (var bug in IsExpaned ? bugs : bugs.Take(1))
            {
                panel.Children.Add(new ScrumItemControl { DataContext = bug });
            }
            if (!IsExpaned && bugs.Count > 1)
            {
                panel.Children.Add(new TextBlock { Text = "+" + (bugs.Count - 1) });
            }
            Content = panel;
        }
    }
}
