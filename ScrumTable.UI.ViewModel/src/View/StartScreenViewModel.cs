/*
 * Backs the start screen. It shows the version of the executing assembly and the description of
 * the entry assembly, switches the onboard keyboard setting kept in ConfigManager, reads the pen
 * flick setting from the registry, and changes the current login account.
 */
using System;
using Unity;
using Microsoft.Win32;
using ScrumTable.Config;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.UserManagement;
using System.Windows.Input;
using System.Reflection;

namespace ScrumTable.UI.ViewModel.View
{
    public class StartScreenViewModel : ViewModelBase 
    {
        private string _error;


        private RelayCommand _activateCommand;

        private bool _isWebActivation = false;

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

        [Dependency]
        public LoginAccountManager LoginAccountList { get; set; }

        [Dependency]
        public ConfigManager ConfigManager { get; set; }

        public bool OnboardKeyboardEnabled 
        {
            get
            {
                return this.ConfigManager.OnboardKeyboardEnabled;
            }
            set
            {
                this.ConfigManager.OnboardKeyboardEnabled = value;
                SendPropertyChanged("OnboardKeyboardEnabled");
            }
        }

        public string AssemblyInfo
        {
            get
            {
                // Reports the version of the assembly that contains this view model, not that of
                // the entry assembly used for the description.
                return  Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                // checks if the entry assembly has a description attribute
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    // Only the first description attribute is used.
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                // isn't set so we return an empty description
                return "";
            }
        }

        public ICommand ChangeKeyBoardSetting
        {
            get
            {
                return new RelayCommand(param => {
                   // Goes through the property so that the new value is written to ConfigManager
                   // and announced.
                   OnboardKeyboardEnabled = !OnboardKeyboardEnabled;
                 },
                        param => true);
            }
        }

        public bool IsFlickEnabled
        {
            get
            {
                // HKEY_CURRENT_USER\Software\Microsoft\Wisp\Pen\SysEventParameters\FlickMode

                object val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Wisp\Pen\SysEventParameters", "FlickMode", "0");
                // Registry.GetValue returns null when the key does not exist and "0" when only the
                // value is missing, so only a stored "1" counts as enabled.
                return (val != null && val.ToString() == "1");
            }
        }

        public void ChangeCurrentUser(long id)
        {
            // The choice of account is passed straight to the login account manager by its id.
            LoginAccountList.SetCurrentLoginAccount(id);
        }
    }
}
