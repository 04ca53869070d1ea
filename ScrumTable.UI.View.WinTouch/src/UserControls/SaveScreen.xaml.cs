/*
 * Runs a save of the current project, or a switch to another user, behind a waiting screen and
 * reports the outcome to the owner through a callback with a SaveState. The screen starts hidden
 * and a timer shows it after 500 ms. A finished operation stops that timer and shows the screen.
 * If the data was not accepted, a menu offers retry, cancel and quit. An accepted result is
 * cancelled and reported as Completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config;
using ScrumTable.DL.Data.Common;
using ScrumTable.UI.View.Localization;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
	/// <summary>
	/// Interaction logic for SaveScreen.xaml
	/// </summary>
	public partial class SaveScreen : UserControl
	{
	    private readonly ScrumViewModelData _scrumData;
		private readonly Action<SaveScreen,SaveState> _action;
		/// <summary>
		/// Result of the last finished save; set only in SaveCompleted. The retry and cancel
		/// handlers rely on it, and the menu holding them becomes visible only after SaveCompleted
		/// has run.
		/// </summary>
		private ICancellableDataResult _stop;
        /// <summary>
        /// When set, the operation is a change to this user instead of a project save.
        /// </summary>
        private readonly Member _member;
	    private readonly DispatcherTimer _dispachTimer;

        public SaveScreen(ScrumViewModelData scrumData, Action<SaveScreen, SaveState> action)
            : this(scrumData, action, null)
        {
        }

        public SaveScreen(ScrumViewModelData scrumData, Action<SaveScreen, SaveState> action, Member changeToUser)
		{
			_scrumData = scrumData;
			_action = action;
            _member = changeToUser;
            DataContext = this;

			InitializeComponent();
		    Visibility = Visibility.Hidden;

            _dispachTimer = new DispatcherTimer();
            // The timer keeps ticking and setting Visible until SaveCompleted stops it.
            _dispachTimer.Tick += (sender, args) => Visibility = Visibility.Visible;
            _dispachTimer.Interval = TimeSpan.FromMilliseconds(500);

            _dispachTimer.Start();
            // A user change gets its own failure text and quit label.
            if (changeToUser!=null)
            {
                SaveText.Content = LanguageDictionary.Current.Translate<String>("Save_User_FaileText", "Content");
                ButtonQuit.Content=LanguageDictionary.Current.Translate<String>("Save_User_Quit", "Content");
            }

            Loaded += OnLoaded;
		}

		private void SaveCompleted(IAsyncResult result)
		{
            if(_dispachTimer.IsEnabled)
            {
                _dispachTimer.Stop();
                Visibility = Visibility.Visible;
            }
			// The completion result must implement ICancellableDataResult, or this cast throws.
			_stop= (ICancellableDataResult) result;
			// The waiting animation stays paused while the menu waits for a choice.
			WaitImage.Pause();

		    if (!_stop.DataAccepted)
		    {
		        Menu.Visibility = Visibility.Visible;
                return;
		    }

		    // The save stopped the automatic saving; it goes on now.
		    _stop.Cancel();
		    _action.Invoke(this, SaveState.Completed);
		}

		private void Save()
		{
		    if (_member==null)
		    {
		        _scrumData.CurrentProject.SaveData(SaveCompleted);
		        return;
		    }

		    _scrumData.DataContext.ChangeUser(_member,SaveCompleted);
		}

		private void OnReTry(object sender, RoutedEventArgs e)
		{
			WaitImage.Resume();
			Menu.Visibility = Visibility.Hidden;

			// The previous result is cancelled before a new attempt starts.
			_stop.Cancel();

			Save();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			_stop.Cancel();
			_action.Invoke(this,SaveState.Cancel);
		}

		private void OnQuit(object sender, RoutedEventArgs e)
		{
            if (_member != null)
            {
                // Quitting a user change still switches to the member, this time without a
                // completion callback.
                _scrumData.DataContext.ChangeUser(_member);
            }
			_action.Invoke(this,SaveState.Quit);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// With no open project there is nothing to save, so completion is reported at once.
			if (_scrumData.CurrentProject == null)
			{
				_action.Invoke(this, SaveState.Completed);
				return;
			}
			Save();
		}
	}
}
