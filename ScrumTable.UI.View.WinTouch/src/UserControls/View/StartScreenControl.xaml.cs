/*
 * Drives the start screen, where the user picks a login account from a list, types a PIN and logs
 * in, registers a new account, or changes an existing one. Picking a row or pressing Enter in a
 * row's PIN box selects that account and makes it the current login account before connecting.
 * Connecting resolves ScrumViewModelData from the injected container at that moment, and
 * connection errors come back through the model's ErrorConnect text. Navigation to the
 * registration view happens by setting the model's CurrentTarget.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Unity;
using ScrumTable.Common.Logging;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.View;
using ScrumTable.Config;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.Localization;
using ScrumTable.UI.View.Util;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// Interaction logic for StartScreenControl.xaml
    /// </summary>
    public partial class StartScreenControl : ScrumUserControl
    {
        private const string WebActivationSite = "http://www.activation.example/LicenseActivation.aspx?c={0}&a={1}";
        private IUnityContainer _container;

        /// <summary>
        /// Unity fills this on build-up; Login resolves ScrumViewModelData from it on each call.
        /// </summary>
        [Dependency]
        public IUnityContainer Container    //don't erase implicit dependency
        {
            get { return _container; }
            set { _container = value; }
        }

        [Dependency]
        public LoginAccountManager LoginAccountManager { get; set; }   //don't erase implicit dependency


        /// <summary>
        /// Stored in the base ViewModel; the getter yields null if that value is not a
        /// StartScreenViewModel.
        /// </summary>
        [Dependency]
        public StartScreenViewModel Model       //don't erase implicit dependency
        {
            get { return ViewModel as StartScreenViewModel; }
            set { ViewModel = value; }
        }

        public StartScreenControl()
        {
            InitializeComponent();
        }

        public ICommand LoginCommand
        {
            get
            {
                // A new command is built on every read; it can run only while a row is selected.
                return new RelayCommand(param => Login(),
                                        param => UserList.SelectedItems.Count != 0);
            }
        }

        private void Login()
        {
            // Makes the selected account current before connecting, and yields the row whose
            // PasswordBox holds the PIN.
            var container = SetSelectedItemToModel();
            if (container != null)
            {
                var ScrumViewModelData = Container.Resolve<ScrumViewModelData>();
                var password = container.FindVisualChild<PasswordBox>().Password;
                // Connection errors reach the screen by being written to the model's ErrorConnect.
                // The log in opens the account's last used screen (else the scrum map).
                ScrumViewModelData.Connect(password, NavigationTarget.Null, true, error => Model.ErrorConnect = error);
            }
        }

        public ICommand ChangeCommand
        {
            get { return new RelayCommand(param => ChangeLogin(), param => UserList.SelectedItems.Count != 0); }
        }

        /// <summary>
        /// Returns null when nothing is selected; otherwise the selected account is made current by
        /// its IdentityTagValue, and its row container is returned.
        /// </summary>
        private ListBoxItem SetSelectedItemToModel()
        {
            if (UserList.SelectedItems.Count == 0)
            {
                return null;
            }

            var container = (ListBoxItem)UserList.ItemContainerGenerator.ContainerFromIndex(UserList.SelectedIndex);
            var selectedUser = UserList.SelectedItem as LoginAccount;
            LoginAccountManager.SetCurrentLoginAccount(selectedUser.IdentityTagValue);
            return container;
        }

        private void ChangeLogin()
        {
            if (SetSelectedItemToModel() == null)
            {
                return;
            }

            // Reached only with a selection, so the registration view opens with the chosen
            // account current.
            Model.CurrentTarget = NavigationTarget.RegisterView;
        }

        /// <summary>
        /// A null or empty name clears the error text; any other name is looked up in the language
        /// dictionary under the "Text" key.
        /// </summary>
        private void ShowError(string textName = null)
        {
            if (string.IsNullOrEmpty(textName))
            {
                Model.ErrorConnect = "";
            }
            else
            {
                Model.ErrorConnect = LanguageContext.Instance.Dictionary.Translate<string>(textName, "Text");
            }
        }


        private void OnDeactiveFlicks(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the Control Panel applet named in Arguments without a window; disposing
                // the Process object releases only its handle and leaves the started program
                // running.
                using (var pc = new Process
                    {
                        StartInfo =
                            {
                                UseShellExecute = false,
                                FileName = @"rundll32.exe",
                                Arguments = @"shell32.dll,Control_RunDLL tabletpc.cpl,,1",
                                CreateNoWindow = true
                            }
                    })
                {
                    pc.Start();
                }
            }
            catch (Exception ex)
            {
                // A failed start is logged and swallowed, so the screen stays usable.
                Logger<StartScreenControl>.Error("OnDeactiveFlicks", ex);
            }
        }



        private void OnRegButtonClick(object sender, RoutedEventArgs e)
        {
            // The new account is made current before the view switches to registration.
            LoginAccountManager.AddAndSetLoginAccount();
            Model.CurrentTarget = NavigationTarget.RegisterView;
        }

        private void OnUserListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UserList.SelectedItems.Count == 0)
            {
                return;
            }

            var container = (ListBoxItem)UserList.ItemContainerGenerator.ContainerFromIndex(UserList.SelectedIndex);
            var passwordEntry = container.FindVisualChild<PasswordBox>();
            // Focus goes to the PIN box so the user can type at once.
            passwordEntry.Focus();

            var selectedUser = UserList.SelectedItem as LoginAccount;
            if (selectedUser != null && !selectedUser.IsLoginRequired)
            {
                // automatic login with empty string, if login is not required.
                Login();
            }
        }

        private void OnExitButtonClicked(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void OnPasswordBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter logs in the account of the row whose PIN box it was typed in; selecting
                // that row logs in an account without login by itself.
                var account = (LoginAccount)((FrameworkElement)sender).DataContext;
                if (UserList.SelectedItem != account)
                {
                    UserList.SelectedItem = account;
                    // Setting SelectedItem raises OnUserListSelectionChanged, which already logs
                    // in such an account; returning here avoids a second Login.
                    if (!account.IsLoginRequired)
                    {
                        return;
                    }
                }
                Login();
            }
        }

        private void OnLanguageChanged(object sender, object newselecteddata)
        {
            // Copies the configured culture into the shared LanguageContext so translated texts
            // follow the new choice.
            LanguageContext.Instance.CultureString = Model.ConfigManager.CultureInfo;
        }
        
    }
}
