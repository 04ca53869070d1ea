/*
 * Backs the registration screen, where the user picks a data storage assembly, a schema, a server
 * and users and then connects. Changing DataType or SchemaName drops the current project,
 * disconnects, and navigates to RegisterView again. Connect only tests the connection, while
 * GoToOK connects toward ProjectConfig and then saves the driver config and the login. When the
 * chosen assembly needs no strong authentication, a demo login and a localhost server are filled
 * in before connecting. The constructor subscribes to ScrumDataGlobal changes, and
 * ReleaseManagedResources removes that subscription again.
 */
using System;
using System.Windows.Input;
using ScrumTable.Common.Text;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.ViewModel.Controller;
using System.Windows;
using System.Collections.Generic;
using ScrumTable.BL.DM.DataManagement;
using System.Collections.ObjectModel;
using ScrumTable.DL.Data.Common;
using ScrumTable.Common.Collections;
using Unity;
using ScrumTable.DL.Data;
using ScrumTable.UI.ViewModel.Data;
using System.Linq;
using ScrumTable.DL.Data.Common.Config.Schema;
using ScrumTable.DL.Data.Common.Config.Driver;

namespace ScrumTable.UI.ViewModel.View
{
    public class RegisterViewModel : ViewModelBase
    {
        [Dependency]
        public LoginAccountManager AccountManager { get; set; }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        /// <summary>
        /// Starts true and is cleared only when the user list has to be seeded with a blank entry.
        /// </summary>
        private bool _isInChangeMode = true;

        /// <summary>
        /// Added to the account manager's server list when that list is empty and no login is
        /// required.
        /// </summary>
        private const string DefaultServerName = "http://localhost";

        /// <summary>
        /// Used as the account's server name when none is set and no login is required.
        /// </summary>
        private const string LocalHostServerName = "localhost";

        private RelayCommand _goToOk;

        private string _error;

        private int _selectedUser;

        /// <summary>
        /// Built lazily on first read of Users and kept afterwards.
        /// </summary>
        private ObservableCollection<Single<string>> _users;

        private RelayCommand _removeUserCommand;

        public bool InWizardMode
        {
            get
            {
                return NavigationTargetUtil.IsWizardTarget(NaviController.CurrentTarget);
            }
        }

        public ObservableCollection<Single<string>> Users
        {
            get
            {
                if (_users == null)
                {
                    // Crypted logins are used when there are any; otherwise user names come from
                    // the decrypted logins, and only the user name (Left) of each pair is kept.
                    if (AccountManager.CurrentLoginAccount.CryptedLogins.Count > 0)
                    {
                        var users = from x in AccountManager.CurrentLoginAccount.CryptedLogins
                                    select new Single<string>(x.Left);

                        _users = new ObservableCollection<Single<string>>(users);
                    }
                    else
                    {
                        var users = from x in AccountManager.CurrentLoginAccount.DeCryptedLogins
                                    select new Single<string>(x.Left);

                        _users = new ObservableCollection<Single<string>>(users);
                    }

                    // With no stored users, one blank entry is added and change mode is switched
                    // off, so the list is never empty once built.
                    if (_users.Count == 0)
                    {
                        _users.Add(new Single<string>(""));
                        IsInChangeMode = false;
                    }
                }
                return _users;
            }
        }

        public bool IsInChangeMode
        {
            get
            {
                // Reading Users first runs the lazy build, which may clear the flag before it is
                // checked here.
                return (Users.Count > 0 && _isInChangeMode) ? true : false;
            }
            private set
            {
                _isInChangeMode = value;
            }
        }

        public List<string> ServerList
        {
            get
            {
                // Returns a copy, so callers that change it do not change the account manager's
                // list.
                return new List<string>(AccountManager.ServerList);
            }
        }

        public int SelectedUserIndex
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                _selectedUser = value;
                SendPropertyChanged("SelectedUserIndex");
            }
        }

        public DomainCollection<Project> Projects
        {
            get
            {
                // There are no projects to show until a data context exists.
                if (ScrumData.DataContext == null)
                {
                    return null;
                }

                return ScrumData.DataContext.Projects;
            }
        }

        public string ErrorConnect
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                SendPropertyChanged("ErrorConnect");
            }
        }

        public ICommand GoToOK
        {
            get
            {
                if (_goToOk == null)
                {
                    // The command parameter is passed on as the pin.
                    _goToOk = new RelayCommand(param => GoTo(NavigationTarget.ProjectConfig, param.ToString()),
                        param => true);
                }
                return _goToOk;
            }
        }

        public RegisterViewModel()
        {
            ScrumDataGlobal.PropertyChanged += OnScrumDataGlobalPropertyChanged;
        }
               
        protected override void ReleaseManagedResources()
        {
            ScrumDataGlobal.PropertyChanged -= OnScrumDataGlobalPropertyChanged;
            base.ReleaseManagedResources();
        }

        public ICommand Connect
        {
            get
            {
                // A new command is created on every read.
                RelayCommand result = new RelayCommand(param => TestConnect(param.ToString()),
                        param => true);
                return result;
            }
        }

        public ICommand RemoveUser
        {
            get
            {
                if (_removeUserCommand == null)
                {
                    // Removes the entry from the displayed list only; the can-execute test keeps
                    // at least one entry in it.
                    _removeUserCommand = new RelayCommand(param => Users.Remove(param as Single<string>),
                         param => param != null && Users.Count > 1);
                }
                return _removeUserCommand;
            }
        }

        public Predicate<string> CheckServerName
        {
            get
            {
                // Relative and absolute URIs are both accepted, so a bare host name passes.
                return new Predicate<string>((obj) =>
                    Uri.IsWellFormedUriString(obj, UriKind.RelativeOrAbsolute));
            }
        }

        public string DataType
        {
            get
            {
                if (string.IsNullOrEmpty(AccountManager.CurrentLoginAccount.DataType))
                {
                    // With no stored type, the setter runs from inside the getter, so the first
                    // read performs the full reset and stores the local XML storage assembly as
                    // the default.
                    DataType = "ScrumTable - Local XML data storage assembly.";
                }
                return AccountManager.CurrentLoginAccount.DataType;
            }
            set
            {
                // Reset current project!

                SchemaName = null;

                ScrumData.CurrentProject = null;
                ScrumData.Disconnect(false);

                SendPropertyChanged("Projects");

                AccountManager.CurrentLoginAccount.DataType = value;
                SendPropertyChanged("DataType");
                SendPropertyChanged("IsLoginRequired");
                SendPropertyChanged("IsPathToSourceRequired");
                SendPropertyChanged("DataLinkType");
                // The first schema offered by the new assembly, if any, becomes the selected
                // schema.
                if (value != null)
                {
                    var assembly = ScrumViewModelData.GetDataAssembly(value);

                    var first = (assembly != null) ? assembly.DataSchemaSelector.FirstOrDefault() : null;
                    if (first != null)
                    {
                        SchemaName = first.Name;
                    }
                }

                // Raises no ChangedView event if RegisterView is already the current target.
                NaviController.GoTo(NavigationTarget.RegisterView);
            }
        }

        public string SchemaName
        {
            get
            {
                return AccountManager.CurrentLoginAccount.SchemaName;
            }
            set
            {
                // Reset current project!
                ScrumData.CurrentProject = null;
                ScrumData.Disconnect(false);

                SendPropertyChanged("Projects");

                AccountManager.CurrentLoginAccount.SchemaName = value;

                SendPropertyChanged("SchemaName");
                NaviController.GoTo(NavigationTarget.RegisterView);
            }
        }

        public bool IsLoginRequired
        {
            get
            {
                // With no data type, login is treated as required.
                if (this.DataType == null)
                {
                    return true;
                }

                var assembly = ScrumViewModelData.GetDataAssembly(this.DataType);
                // An unknown assembly is also treated as requiring a login.
                return assembly == null || assembly.AssemblyRequiresStrongAuthentication;
            }
        }

        public bool IsPathToSourceRequired
        {
            get
            {
                // Any link format other than None needs a path to the source.
                return this.DataLinkType != DataSourceLinkFormat.None;
            }
        }

        public DataSourceLinkFormat DataLinkType
        {
            get
            {
                if (this.DataType == null)
                {
                    return DataSourceLinkFormat.None;
                }

                var result = ScrumViewModelData.GetDataAssembly(this.DataType);
                if (result != null)
                {
                    return result.AssemblyRequiredLinkFormat;
                }
                return DataSourceLinkFormat.None;
            }
        }
        
        public IDriverConfigSource DriverConfig
        {
            get
            {
                var assembly = ScrumViewModelData.GetDataAssembly(this.DataType);

                if(assembly != null)
                {
                    // Driver config names are stored per data type in the login account.
                    var configName = AccountManager.CurrentLoginAccount.GetConfigForConnection(DataType);

                    if(!string.IsNullOrEmpty(configName))
                    {
                        var currentConfig = assembly.DriverConfigSelector.FirstOrDefault(x => x.Name == configName);

                        // If the stored name no longer matches any config, the default config is
                        // used and its name is stored in place of the old one.
                        if(currentConfig == null)
                        {
                            // Select default
                            currentConfig = assembly.DriverConfigSelector.Default;
                            AccountManager.CurrentLoginAccount.SetConfigForConnection(DataType, assembly.DriverConfigSelector.Default.Name);
                        }

                        return currentConfig;
                    }
                }
                
                // Null when the assembly is unknown or no config name is stored for this data
                // type.
                return null;
            }
        }

        public void AddServer(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // A duplicate name is not added again, but ServerList is still announced.
                if(!AccountManager.ServerList.Contains(name))
                {
                    AccountManager.ServerList.Add(name);
                }

                SendPropertyChanged("ServerList");
            }
        }

        public void ActivateAdvancedSettings()
        {
            var configName = AccountManager.CurrentLoginAccount.GetConfigForConnection(DataType);

            // A driver config is created only when this data type has none stored; an existing one
            // is left alone.
            if (string.IsNullOrEmpty(configName))
            {
                var assembly = ScrumViewModelData.GetDataAssembly(this.DataType);
                
                if (assembly != null)
                {
                    var config = assembly.DriverConfigSelector.Create();
                    AccountManager.CurrentLoginAccount.SetConfigForConnection(DataType, config.Name);
                }
            }

            // Announced in every case so that the view picks up the config again.
            SendPropertyChanged("DriverConfig");
        }

        public void RemoveServer(string name)
        {
            if (!string.IsNullOrEmpty(name) && AccountManager.ServerList.Contains(name))
            {
                AccountManager.ServerList.Remove(name);

                SendPropertyChanged("ServerList");
                
            }
        }

        private void TestConnect(string pin)
        {
            // A pin that is missing or shorter than four characters becomes "1234"; for example
            // "12" becomes "1234", while "98765" is kept.
            pin = string.IsNullOrEmpty(pin) || pin.Length < 4 ? "1234" : pin;

            ErrorConnect = "";
            SetLoginAccNotRequired();
            AccountManager.CurrentLoginAccount.Pin = pin;
            // Connection errors arrive through the callback and are shown through ErrorConnect,
            // which was cleared just before.
            ScrumData.Connect(pin, NavigationTarget.Null, e => ErrorConnect = e, null);
            NaviController.GoTo(NavigationTarget.RegisterView);
        }

        private void GoTo(NavigationTarget toGo, string pin)
        {
            // When no login is required the pin is forced to "1234"; otherwise the given pin is
            // used without the length check that TestConnect applies.
            pin = IsLoginRequired ? pin : "1234";

            ErrorConnect = "";
            SetLoginAccNotRequired();
            AccountManager.CurrentLoginAccount.Pin = pin;
            ScrumData.Connect(pin, NavigationTarget.ProjectConfig, true, e => ErrorConnect = e, null);

            // The driver config is saved only if it exists and reports that it can be saved; the
            // login is saved in every case.
            if (DriverConfig != null && DriverConfig.CanSave)
            {
                DriverConfig.Save();
            }

            AccountManager.SaveLogin();
        }

        private void SetLoginAccNotRequired()
        {
            if (!IsLoginRequired)
            {
                // Counts through the copying ServerList property but adds to the account manager's
                // real list.
                if (ServerList.Count == 0)
                {
                    AccountManager.ServerList.Add(DefaultServerName);
                }

                // An existing server name is kept; only an empty one becomes "localhost".
                AccountManager.CurrentLoginAccount.ServerName = (string.IsNullOrEmpty(AccountManager.CurrentLoginAccount.ServerName)) ? LocalHostServerName : AccountManager.CurrentLoginAccount.ServerName;
                AccountManager.CurrentLoginAccount.SetLogin("Demo", "1234");
            }
        }

        private bool CanDeleteUser(object param)
        {
            // Follows the same rule as the can-execute test of RemoveUser.
            return param != null && Users.Count > 1;
        }
        
        private void OnScrumDataGlobalPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Projects reads from DataContext, so a new data context is announced as a change of
            // Projects.
            if(e.PropertyName == "DataContext")
            {
                SendPropertyChanged("Projects");
            }
        }
    }
}
