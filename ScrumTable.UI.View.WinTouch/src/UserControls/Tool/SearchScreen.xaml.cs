/*
 * Presents a touch search screen whose view model is injected by Unity: each edit of the search
 * box is copied into the model's filter text, and the search button or a released Return key calls
 * FilterSettingChanged. The search box gets focus on first load.
 */
using System.Windows;
using System.Windows.Input;
using Unity;
using ScrumTable.UI.ViewModel.Tools;
namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    public partial class SearchScreen : ScrumUserControl
    {
    #region Setup

        #region Dependency

        [Dependency]
        public ViewModelSearchScreen Model
        {
            get
            {
                return (ViewModelSearchScreen)DataContext;
            }
            set
            {
                // The to-do list's cell size comes from the configured control size before
                // DataContext is set, so the assigned model and its config must be non-null.
                TasksListToDo.TheListBox.MultipleColumnsRowsSize = 
                    new Size(value.ScrumData.ConfigManager.Config.ControlSize.X, value.ScrumData.ConfigManager.Config.ControlSize.Y);
                DataContext = value;
            }
        }

        public SearchScreen()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        #endregion

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means a later reload does not take focus again.
            Loaded -= OnLoaded;
            TxtSearch.Focus();
        }

        #endregion

        #region Event Handler

        private void OnFilterTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Model.FilterText = TxtSearch.Text;
        }
        
        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            this.Model.FilterSettingChanged();
        }

        private void OnSearchKeyUp(object sender, KeyEventArgs e)
        {
            // Other keys are ignored, and holding Return runs the search once, on release.
            if (e.Key == Key.Return)
            {
                this.Model.FilterSettingChanged();
            }
        }
        #endregion
        
    }
}
