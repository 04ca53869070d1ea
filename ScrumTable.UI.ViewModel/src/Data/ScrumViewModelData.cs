using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.UI.ViewModel.Controller;
using Unity;

namespace ScrumTable.UI.ViewModel.Data
{
    /// <summary>
    /// The data the screens share: the connection of the logged-in account to its data source
    /// (the domain context), the project and the iteration worked on, and the members whose
    /// items are hidden.
    /// </summary>
    public class ScrumViewModelData : INotifyPropertyChanged
    {
        private Project _currentProject;
        private Iteration _currentIteration;

        public event PropertyChangedEventHandler PropertyChanged;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ConfigManager ConfigManager { get; set; }

        [Dependency]
        public LoginAccountManager AccountManager { get; set; }

        [Dependency]
        public ScrumController NaviController { get; set; }

        /// <summary>
        /// The domain model of the connected data source; null while not connected.
        /// </summary>
        public IDomainContext DataContext { get; private set; }

        public Project CurrentProject
        {
            get { return _currentProject; }
            set
            {
                _currentProject = value;
                if (value != null)
                {
                    AccountManager.CurrentLoginAccount.ProjectId = value.Id;
                    Container.Resolve<ElementManager>().SetCurrentConfig(value);
                }
                OnPropertyChanged("CurrentProject");
            }
        }

        public Iteration CurrentIteration
        {
            get { return _currentIteration; }
            set
            {
                _currentIteration = value;
                if (value != null)
                {
                    AccountManager.CurrentLoginAccount.IterationId = value.Id;
                }
                OnPropertyChanged("CurrentIteration");
            }
        }

        /// <summary>
        /// The data driver of the given description.
        /// </summary>
        public static DataAssembly GetDataAssembly(string description)
        {
            return DataConnectionFactory.CachedDataAssemblies.FirstOrDefault(assembly => assembly.Description == description);
        }

        public void Connect(string pin, NavigationTarget target, Action<string> onError, Action onConnected)
        {
            Connect(pin, target, false, onError, onConnected);
        }

        /// <summary>
        /// Connects the current account (its logins decrypted with the PIN) to its data source,
        /// chooses its project and iteration, loads the project's data where asked, and goes to
        /// the target screen. Errors go to onError.
        /// </summary>
        public void Connect(string pin, NavigationTarget target, bool loadProjectData, Action<string> onError, Action onConnected = null)
        {
            LoginAccount account = AccountManager.CurrentLoginAccount;
            try
            {
                DataAssembly assembly = GetDataAssembly(account.DataType);
                if (assembly == null)
                {
                    throw new InvalidOperationException(account.DataType);
                }
                SelectSources(assembly, account);
                account.Decrypt(pin);
                IList<ConnectionInformation> connections = account.DeCryptedLogins.Select(login => new ConnectionInformation(login.Left, login.Right)).ToList();
                account.Pin = pin;
                if (connections.Count == 0)
                {
                    connections.Add(new ConnectionInformation(string.Empty, string.Empty));
                }

                Disconnect(false);
                DataContext = DomainContextFactory.Create(DataConnectionFactory.Create(assembly));
                DataContext.Connect(new DispatcherDataSyncDispatcher(Application.Current.Dispatcher),
                    new ConnectionInformationManager(connections[0], connections.Skip(1).ToArray()),
                    result => OnConnected(((DataResult)result).Error, account, target, loadProjectData, onError, onConnected),
                    account.ServerName);
            }
            catch (Exception e)
            {
                onError(e.Message);
            }
        }

        /// <summary>
        /// Closes the connection. A log out first saves the project on the main window's save
        /// screen (a cancelled save keeps the session), then logs the account out.
        /// </summary>
        public void Disconnect(bool logOut)
        {
            IRunTaskWithGuiSupplie gui = Application.Current == null ? null : Application.Current.MainWindow as IRunTaskWithGuiSupplie;
            if (logOut && gui != null)
            {
                gui.RunSave(state =>
                {
                    if (state != SaveState.Cancel)
                    {
                        Disconnect(false);
                        NaviController.LogOut();
                    }
                });
                return;
            }
            if (DataContext != null)
            {
                CurrentIteration = null;
                CurrentProject = null;
                if (DataContext.IsConnected)
                {
                    DataContext.Disconnect();
                }
                DataContext.Dispose();
                DataContext = null;
                OnPropertyChanged("DataContext");
            }
            if (logOut)
            {
                NaviController.LogOut();
            }
        }

        /// <summary>
        /// Chooses the project and iteration of the given ids; the first project, and the
        /// iteration running today (else the first), where there are none such.
        /// </summary>
        public void SetCurrentProjectAndIteration(string projectId, string iterationId)
        {
            if (DataContext == null)
            {
                return;
            }
            Project project = (projectId == null) ? null : DataContext.Projects.TryGetById(projectId);
            CurrentProject = project ?? DataContext.Projects.FirstOrDefault();
            if (CurrentProject == null)
            {
                return;
            }
            Iteration iteration = (iterationId == null) ? null : CurrentProject.Iterations.TryGetById(iterationId);
            CurrentIteration = iteration
                ?? CurrentProject.Iterations.FirstOrDefault(current => current.StartTime <= DateTime.Now && DateTime.Now <= current.EndTime)
                ?? CurrentProject.Iterations.FirstOrDefault();
        }

        /// <summary>
        /// Tells whether an item is shown: items assigned to a member the account hides are not.
        /// </summary>
        public bool ContainsFilter(object item)
        {
            ScrumItemBase scrumItem = item as ScrumItemBase;
            IScrumItemViewModel<ScrumItemBase> viewModel = item as IScrumItemViewModel<ScrumItemBase>;
            if (viewModel != null)
            {
                scrumItem = viewModel.Original;
            }
            if (scrumItem == null || scrumItem.IsDisposed || AccountManager.CurrentLoginAccount == null)
            {
                return true;
            }
            Member member = scrumItem.AssignedMember;
            return member == null || !AccountManager.CurrentLoginAccount.HiddenMembers.Contains(member.Name);
        }

        /// <summary>
        /// Hides or shows the items of a member for the current account; the screens filter their
        /// items again.
        /// </summary>
        public void SetMemberHidden(string memberName, bool hidden)
        {
            List<string> hiddenMembers = AccountManager.CurrentLoginAccount.HiddenMembers;
            hiddenMembers.Remove(memberName);
            if (hidden)
            {
                hiddenMembers.Add(memberName);
            }
            OnPropertyChanged("Filter");
        }

        /// <summary>
        /// The user story, task or bug of the current project with the given id.
        /// </summary>
        public ScrumItemBase FindScrumItem(string id)
        {
            if (CurrentProject == null)
            {
                return null;
            }
            IEnumerable<UserStory> stories = CurrentProject.Stories.Concat(CurrentProject.Iterations.SelectMany(iteration => iteration.Stories)).ToList();
            IEnumerable<ScrumItemBase> items = stories.Cast<ScrumItemBase>()
                .Concat(stories.SelectMany(story => story.Tasks.Cast<ScrumItemBase>().Concat(story.Bugs)))
                .Concat(CurrentProject.Bugs)
                .Concat(CurrentProject.Iterations.SelectMany(iteration => iteration.Bugs));
            return items.FirstOrDefault(item => item.Id == id);
        }

        private static void SelectSources(DataAssembly assembly, LoginAccount account)
        {
            assembly.DataSchemaSelector.Selected = assembly.DataSchemaSelector.FirstOrDefault(schema => schema.Name == account.SchemaName) ?? assembly.DataSchemaSelector.Default;
            string configName = account.GetConfigForConnection(account.DataType);
            assembly.DriverConfigSelector.Selected = assembly.DriverConfigSelector.FirstOrDefault(config => config.Name == configName) ?? assembly.DriverConfigSelector.Default;
        }

        private void OnConnected(Exception error, LoginAccount account, NavigationTarget target, bool loadProjectData, Action<string> onError, Action onConnected)
        {
            if (error != null)
            {
                onError(error.Message);
                return;
            }
            OnPropertyChanged("DataContext");
            SetCurrentProjectAndIteration(account.ProjectId, account.IterationId);
            if (loadProjectData && CurrentProject != null)
            {
                CurrentProject.LoadData(null);
            }
            NaviController.Login();
            NaviController.GoTo(target);
            if (onConnected != null)
            {
                onConnected();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
