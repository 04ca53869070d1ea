/*
 * Drives a login form: it checks the chosen server, data connection, schema, user rows, PINs and
 * project, marks each empty or invalid field with a thick red border, and then passes the
 * user/password list and a PIN to the view model's account manager and its Connect or GoToOK
 * command. The Model setter subscribes to the view model's property changes, so a change of
 * DataType or DriverConfig rebuilds the advanced-settings checkboxes from the driver
 * configuration. Passwords are read from the PasswordBox inside each generated item container of
 * UserList, so those rows must be realized when validation or GetUserList runs. In change mode the
 * Loaded handler writes one fixed string into every realized password box.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.View;
using Unity;
using System;
using System.Linq;
using ScrumTable.UI.View.Localization;
using Microsoft.Win32;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    public partial class Register
    {
        #region Properties (2) 

        /// <summary>
        /// Filled by the Unity container through property injection.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Injected by Unity; the getter casts the base ViewModel, so whatever is stored there must
        /// be a RegisterViewModel.
        /// </summary>
        [Dependency]
        public RegisterViewModel Model
        {
            get
            {
                return (RegisterViewModel)ViewModel;
            }
            set
            {
                ViewModel = value;

                // Subscribing here lets OnModelPropertyChanged rebuild the advanced-settings
                // checkboxes whenever DataType or DriverConfig changes; each assignment adds one
                // more subscription.
                value.PropertyChanged += new PropertyChangedEventHandler(OnModelPropertyChanged);
            }
        }

        #endregion Properties 
        #region Constructors (1) 

        public Register()
        {
            InitializeComponent();

            // OnLoaded stays attached across loads until, in change mode, it has filled at least
            // one password box.
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        #endregion Constructors 
        #region Methods (8) 
        // Private Methods (8) 
        private void CreateUiForCustomConfigs()
        {
            // Clearing first makes each call replace the panel's content, so repeated property
            // changes never stack duplicate checkboxes.
            AdvancedSettingPanel.Children.Clear();

            // Without a driver configuration the panel is left empty.
            if(Model.DriverConfig != null)
            {
                // Top-level properties come first, then every section in each collection held by
                // Sections, in enumeration order.
                CreateSectionProperties(Model.DriverConfig.SourceData.SectionName, Model.DriverConfig.SourceData.Properties);

                foreach(var section in Model.DriverConfig.SourceData.Sections)
                {
                    foreach(IXmlConfigSection item in section.Value)
                    {
                        CreateSectionProperties(item.SectionName, item.Properties);
                    }
                }
            }
        }

        private void CreateSectionProperties(string sectionName, IEnumerable<KeyValuePair<string, IXmlConfigProperty>> sectionProperties)
        {
            foreach(var property in sectionProperties)
            {
                // Only writable boolean properties get a checkbox; other types and read-only ones
                // are skipped. The cast below expects Value to hold a boxed bool.
                if(property.Value.Type == typeof(bool) && !property.Value.IsReadOnly)
                {
                    // Name and fallback caption are sectionName_PropertyName; the caption is first
                    // looked up as Config_ plus that key, e.g. section Main and property Sync give
                    // Config_Main_Sync, falling back to Main_Sync when the translation is null.
                    SurfaceCheckBox tb = new SurfaceCheckBox()
                                             {
                                                 Name = sectionName + "_" + property.Value.PropertyName,
                                                 IsChecked = (bool)property.Value.Value,
                                                 Content = new TextBlock()
                                                               {
                                                                   TextWrapping = System.Windows.TextWrapping.Wrap,
                                                                   Text = LanguageContext.Instance.Dictionary.Translate<string>("Config_" + sectionName + "_" + property.Value.PropertyName, "Text") ??
                                                                          (sectionName + "_" + property.Value.PropertyName), // search for required information in Language files
                                                               }, 

                                                 /* Layout info */
                                                 Padding = new Thickness(10),
                                                 Margin = new Thickness(10, 0, 0, 0),
                                                 VerticalContentAlignment = VerticalAlignment.Center,
                                                 VerticalAlignment = VerticalAlignment.Center,
                                             };

                    AdvancedSettingPanel.Children.Add(tb);
                    // The two-way binding writes checkbox changes back into the configuration
                    // property's Value.
                    BindingUtil.BindSourcePath(tb, SurfaceCheckBox.IsCheckedProperty, "Value", property.Value, BindingMode.TwoWay);
                }
            }
        }

        /// <summary>
        /// Every check runs even after a failure because results are combined with &amp;=, so all
        /// invalid fields get their red border in one pass. With checkPin false, as used by
        /// Connect, the PIN pair and project are not checked.
        /// </summary>
        private bool CheckItems(bool checkPin)
        {
            bool result = true;

            if(Model.IsPathToSourceRequired)
            {
                // Plain assignment works because result is still true here.
                result = CheckItem(ServerList, ServerList.SelectedItem);
            }



            if(Model.IsLoginRequired)
            {
                result &= CheckItem(DataConnectionList, DataConnectionList.SelectedItem);
                result &= CheckItem(DataSchemaList, DataSchemaList.SelectedItem);
                // The user list counts only as filled or empty: an empty string fails CheckItem,
                // the placeholder "1" passes.
                result &= CheckItem(UserList, UserList.Items.Count == 0 ? "" : "1");

                for(int i = 0; i < UserList.Items.Count; ++i)
                {
                    // This relies on a container having been generated for each row.
                    ListBoxItem item = (ListBoxItem)UserList.ItemContainerGenerator.ContainerFromIndex(i);
                    SurfaceTextBox tbUser = item.FindVisualChild<SurfaceTextBox>();
                    PasswordBox tbPassword = item.FindVisualChild<PasswordBox>();

                    result &= CheckItem(tbUser, tbUser.Text);
                    result &= CheckItem(tbPassword, tbPassword.Password);
                }
            }

            if(checkPin)
            {
                // The PIN pair is checked only when not in change mode; each box is checked
                // against the other so both get marked.
                if (!Model.IsInChangeMode && Model.IsLoginRequired)
                {
                    result &= CheckPin(Pin1, Pin1.Password, Pin2.Password);
                    result &= CheckPin(Pin2, Pin2.Password, Pin1.Password);
                }

                result &= CheckItem(CurrentProject, CurrentProject.SelectedItem);
            }

            return result;
        }

        /// <summary>
        /// A value fails when it is null or its ToString is empty. Success resets BorderBrush to
        /// null, which hides the red mark; BorderThickness is left as set.
        /// </summary>
        private bool CheckItem(Control control, object value)
        {
            if(value == null || string.IsNullOrEmpty(value.ToString()))
            {
                control.BorderBrush = new SolidColorBrush(Colors.Red);
                control.BorderThickness = new Thickness(3);
                return false;
            }

            control.BorderBrush = null;

            return true;
        }

        /// <summary>
        /// Fails when the PIN is null, shorter than 4 characters or differs from value2: "123"
        /// fails, "1234" vs "1235" fails, "1234" vs "1234" passes. Passing the same string twice
        /// checks only the length.
        /// </summary>
        private bool CheckPin(Control control, string value, string value2)
        {
            if(value == null || value.Length < 4 || value != value2)
            {
                control.BorderBrush = new SolidColorBrush(Colors.Red);
                control.BorderThickness = new Thickness(3);
                return false;
            }

            control.BorderBrush = null;

            return true;
        }

        /// <summary>
        /// Pairs the name in Model.Users at index i with the password typed in row i, so both must
        /// list users in the same order.
        /// </summary>
        private List<SerializablePair<string, string>> GetUserList()
        {
            List<SerializablePair<string, string>> result = new List<SerializablePair<string, string>>();
            
            for(int i = 0; i < UserList.Items.Count; ++i)
            {
                ListBoxItem item = (ListBoxItem)UserList.ItemContainerGenerator.ContainerFromIndex(i);
                PasswordBox tb = item.FindVisualChild<PasswordBox>();

                // The user name comes from the model, not from the row's text box.
                result.Add(new SerializablePair<string, string>(Model.Users[i].Value, tb.Password));
            }

            return result;
        }

        /// <summary>
        /// Rows without a generated container are skipped; the return value tells OnLoaded whether
        /// any box was filled.
        /// </summary>
        private bool SetPwdOnAllPasswordBoxes()
        {
            bool any = false;
            for(int i = 0; i < UserList.Items.Count; ++i)
            {
                ListBoxItem item = (ListBoxItem)UserList.ItemContainerGenerator.ContainerFromIndex(i);

                if (item != null)
                {
                    PasswordBox tb = item.FindVisualChild<PasswordBox>();
                    // The same fixed string goes into every realized password box.
                    tb.Password = "$3_DEFAULT_2£";
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Serves both open and save dialogs through the FileDialog base. With no data assembly the
        /// extension stays empty and the filter becomes "*|*"; with ".xml" it would be
        /// "*.xml|*.xml".
        /// </summary>
        private void OpenFile(FileDialog dialog)
        {
            /* get extension and filter with driver extension */
            DataAssembly assembly = ScrumViewModelData.GetDataAssembly(Model.DataType);
            string extension = string.Empty;

            if(assembly != null)
            {
                extension = assembly.AssemblyRequiredDataExtension;
            }

            // CheckFileExists off lets a file name that does not exist yet be accepted, as the
            // save dialog needs.
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = extension;
            dialog.Filter = "*" + extension + "|*" + extension;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dialog.Title = LanguageContext.Instance.Dictionary.Translate<string>("Register_SelectFile", "Content");

            // The dialog result is not read; an empty FileName, as after cancelling, adds nothing.
            dialog.ShowDialog();

            string path = dialog.FileName;

            if(!string.IsNullOrEmpty(path))
            {
                // The path is added to the model first and then selected in ServerList.
                Model.AddServer(path);
                ServerList.SelectedItem = path;
            }
        }

        #endregion Methods
        #region Overrides of ScrumUserControl

        protected override void ReleaseManagedResources()
        {
            // Detaches OnLoaded in case it never removed itself.
            this.Loaded -= OnLoaded;
            base.ReleaseManagedResources();
        }

        #endregion
        #region Handlers (13) 

        /// <summary>
        /// With a driver configuration the button toggles the panel: a filled panel is cleared, an
        /// empty one is built. Otherwise the model is asked to activate advanced settings.
        /// </summary>
        private void OnAdvancedSettingClick(object sender, RoutedEventArgs e)
        {
            if(Model.DriverConfig != null)
            {
                if(AdvancedSettingPanel.Children.Count > 0)
                {
                    AdvancedSettingPanel.Children.Clear();
                }
                else
                {
                    CreateUiForCustomConfigs();
                }

                return;
            }

            Model.ActivateAdvancedSettings();
        }
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Return runs the same path as the Connect button.
                OnSurfaceButtonClickConnect(sender, e);
                ((UIElement)sender).Focus(); // do not forget focus for enter
            }
        }
        private void OnSurfaceButtonClick(object sender, RoutedEventArgs e)
        {
            // Final confirmation includes PIN and project checks. In change mode Pin1 goes to
            // ChangeLogins and Pin2 to GoToOK; otherwise Pin1 is used.
            if(CheckItems(true))
            {
                // Change pin ok
                if(Model.IsInChangeMode)
                {
                    Model.AccountManager.CurrentLoginAccount.ChangeLogins(GetUserList(), Pin1.Password);
                    Model.GoToOK.Execute(Pin2.Password);
                }
                // Login in
                else
                {
                    Model.AccountManager.CurrentLoginAccount.SetLogins(GetUserList());
                    Model.GoToOK.Execute(Pin1.Password);
                }
            }
            else
            {
                // Check pin error
                if(Pin1.Password != Pin2.Password && !Model.IsInChangeMode && Model.IsLoginRequired)
                {
                    Model.ErrorConnect = LanguageDictionary.Current.Translate<string>("Register_Error_Pin_Equal", "Content");
                }
                // Check pin short
                else if((Pin1.Password.Length < 4 || Pin2.Password.Length < 4) && Model.IsLoginRequired)
                {
                    Model.ErrorConnect = LanguageDictionary.Current.Translate<string>("Register_Error_Pin_Short", "Content");
                }
                // Check project error
                else if(CurrentProject.SelectedItem == null)
                {
                    Model.ErrorConnect = LanguageDictionary.Current.Translate<string>("Register_No_Project", "Content");
                }
            }
        }

        private void OnSurfaceButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Model.ScrumData.Disconnect(true);
        }

        private void OnSurfaceButtonClickConnect(object sender, RoutedEventArgs e)
        {
            if(CheckItems(false))
            {
                if(Model.IsInChangeMode)
                {
                    // In change mode with login required, Pin1 must pass the length check
                    // (compared with itself); otherwise an error message is shown and nothing
                    // connects.
                    if(!Model.IsLoginRequired || CheckPin(Pin1, Pin1.Password, Pin1.Password))
                    {
                        Model.AccountManager.CurrentLoginAccount.ChangeLogins(GetUserList(), Pin1.Password);
                        Model.Connect.Execute(Pin1.Password);
                    }
                    else
                    {
                        Model.ErrorConnect = LanguageDictionary.Current.Translate<string>("Register_Error_Old_Pin_Required", "Content");
                    }
                }
                else
                {
                    Model.AccountManager.CurrentLoginAccount.SetLogins(GetUserList());
                    Model.Connect.Execute(Pin1.Password);
                }
            }
        }

        private void OnAddUserClick(object sender, RoutedEventArgs e)
        {
            // Adds an empty user row, which fails validation until it is filled.
            Model.Users.Add(new Single<string>(""));
        }

        private void OnAddCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Model.AddServer(e.Parameter.ToString());
            ServerList.SelectedItem = e.Parameter.ToString();
        }

        private void OnCanAddCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for a non-empty parameter not already in the account manager's server
            // list, so duplicate servers are never added.
            e.CanExecute = !string.IsNullOrEmpty(e.Parameter.ToString()) && !Model.AccountManager.ServerList.Contains(e.Parameter.ToString());
        }

        private void OnRemoveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears the selection first when the removed server is the selected one, compared by
            // reference.
            if(ServerList.SelectedItem == e.Parameter)
            {
                ServerList.SelectedItem = null;
            }

            Model.RemoveServer(e.Parameter.ToString());
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The && short-circuits: outside change mode no box is filled and the handler stays
            // attached; in change mode it detaches only once some row existed to fill.
            if(Model.IsInChangeMode && SetPwdOnAllPasswordBoxes())
            {
                this.Loaded -= OnLoaded;
            }
        }

        private void OnAddFilePath(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() 
            { 
                Multiselect = false, 
            };

            OpenFile(dialog);
        }

        private void OnNewFilePath(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            OpenFile(dialog);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilding here keeps the advanced settings in step with the current driver
            // configuration.
            if (e.PropertyName == "DataType" || e.PropertyName == "DriverConfig")
            {
                CreateUiForCustomConfigs();
            }
        }

        #endregion Handlers 
    }
}
