/*
 * Tracks which screen the application is on and raises events when that screen changes or a user
 * logs in or out. Login restores the current login account's project, iteration, config and last
 * used screen, then navigates there. LogOut raises its event first, then saves the login, config
 * and element data, and returns to the start view. GoTo is the only place CurrentTarget changes,
 * and it fires ChangedView only when the target really changes.
 */
using System;

using Unity;

using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Logging;
using ScrumTable.Common.Text;

namespace ScrumTable.UI.ViewModel.Controller
{
    public class ScrumController
    {
        [Dependency]
        public IUnityContainer Container { get; set; }
        
        public event ChangedEventHandler ChangedView;

        protected virtual void OnChanged(NavigationEventArgs eventArgs)
        {
            if (ChangedView != null)
            {
                ChangedView(this, eventArgs);
            }
        }

        public event LogOutEventHandler LoggedOut;

        public event LogInEventHandler LoggedIn;

        public event DataLogOutEventHandler DataLogOut;

        public NavigationTarget CurrentTarget { get; private set; }

        public void Login()
        {
            // State is restored only when coming from the start view or from no view yet; from any
            // other screen Login just raises LoggedIn.
            if (CurrentTarget == NavigationTarget.StartView || CurrentTarget == NavigationTarget.Null)
            {
                LoginAccountManager accountManager = Container.Resolve<LoginAccountManager>();
                
                NavigationTarget target;
                // An empty or unparsable stored screen name falls back to ScrumMap.
                if (string.IsNullOrEmpty(accountManager.CurrentLoginAccount.LastUsedScreen) || !StringUtil.TryParseEnum(accountManager.CurrentLoginAccount.LastUsedScreen, out target))
                {
                    target = NavigationTarget.ScrumMap;
                }

                // Logging in must leave the start view, so a stored StartView is also mapped to
                // ScrumMap.
                if (target == NavigationTarget.StartView)
                {
                    target = NavigationTarget.ScrumMap;
                }

                Container.Resolve<ScrumViewModelData>().SetCurrentProjectAndIteration(
                    accountManager.CurrentLoginAccount.ProjectId,
                    accountManager.CurrentLoginAccount.IterationId);

                Container.Resolve<ConfigManager>().SetCurrentConfig(accountManager.CurrentLoginAccount.ConfigId);
                GoTo(target);
            }

            OnLogIn();
        }

        public void LogOut()
        {
            // Handlers run before anything is saved or the view changes back to StartView.
            OnLogOut();
            
            Container.Resolve<LoginAccountManager>().SaveLogin();
            Container.Resolve<ConfigManager>().Save();
            Container.Resolve<ElementManager>().Save();

            GoTo(NavigationTarget.StartView);  
        }

        public void FireDataLogOut()
        {
            OnDataLogOut();
        }

        public void GoTo(NavigationTarget to)
        {
            // Repeating the current target or asking for Null does nothing, so GoTo(ScrumMap)
            // while on ScrumMap fires no event.
            if (CurrentTarget != to && to != NavigationTarget.Null)
            {
                NavigationEventArgs eventArgs = new NavigationEventArgs(to);
                
                CurrentTarget = to;

                OnChanged(eventArgs);
            }
        }
            
        protected virtual void OnLogOut()
        {
            if (LoggedOut != null)
            {
                LoggedOut(this, new EventArgs());
            }
        }

        protected virtual void OnLogIn()
        {
            if (LoggedIn != null)
            {
                LoggedIn(this, new EventArgs());
            }
        }

        protected virtual void OnDataLogOut()
        {
            if (DataLogOut != null)
            {
                DataLogOut(this, new EventArgs());
            }
        }
    }
}
