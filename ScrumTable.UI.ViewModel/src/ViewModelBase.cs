namespace ScrumTable.UI.ViewModel
{
    #region USING

    using ScrumTable.Common;
    using ScrumTable.Config.ElementManagement;
    using ScrumTable.UI.ViewModel.Controller;
    using ScrumTable.UI.ViewModel.Data;
    using Unity;
    using System.ComponentModel;
    using System.Windows;

    #endregion

    /// <summary>
    /// Redefines the <see cref="DisposeBase"/> class as a view model specific class.
    /// </summary>
    public class ViewModelBase : DisposeBase, INotifyPropertyChanged
    {
        #region SINGLETONS

        private NavigationTarget _currentTarget;
        private ScrumController _naviController;
        /// <summary>
        /// Static, so one instance is shared by all view models and is resolved only on first use,
        /// then kept for the lifetime of the app.
        /// </summary>
        private static ElementManager _elementManager;
        private static ScrumViewModelData _scrumData;
        private static IUnityContainer _appContainer;

        #endregion

        #region SERVICES

        /// <summary>
        /// Loads or sets the <see cref="ScrumController"/> service of the application.
        /// The actual value will be injected.
        /// </summary>
        [Dependency]
        public ScrumController NaviController
        {
            get
            {
                return _naviController;
            }
            set
            {
                _naviController = value;
                // A null value throws here. The handler is removed again in
                // ReleaseManagedResources.
                _naviController.ChangedView += OnChangedView;
            }
        }

        /// <summary>
        /// Loads the <see cref="ElementManager"/> of the application.
        /// </summary>
        public ElementManager ElementManager
        {
            get
            {
                if (_elementManager == null)
                {
                    // Requires Application.Current.MainWindow to be set and to implement
                    // IAppScreen. Otherwise the cast or the member access throws.
                    _elementManager = ((IAppScreen)Application.Current.MainWindow).Container.Resolve<ElementManager>();
                }
                return _elementManager;
            }
        }

        #endregion

        #region DATA

        /// <summary>
        /// Provides an accessor to the app's global repository of scrum data.
        /// </summary>
        protected static ScrumViewModelData ScrumDataGlobal
        {
            get
            {
                if (_scrumData == null)
                {
                    _scrumData = ((IAppScreen)Application.Current.MainWindow).Container.Resolve<ScrumViewModelData>();
                }
                return _scrumData;
            }
        }

        /// <summary>
        /// Provides a reference to the app's IoC container.
        /// </summary>
        protected static IUnityContainer AppContainer
        {
            get
            {
                if (_appContainer == null)
                {
                    _appContainer = ((IAppScreen)Application.Current.MainWindow).Container;
                }
                return _appContainer;
            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Direclty gets the current target from the <see cref="NaviController"/>.
        /// </summary>
        public NavigationTarget CurrentTarget
        {
            get
            {
                // None means "not yet known", so while the controller also reports None, every
                // read asks it again.
                if (_currentTarget == NavigationTarget.Null)
                {
                    _currentTarget = NaviController.CurrentTarget;
                }
                return _currentTarget;
            }
            set
            {
                // Does not store the value. The cached target changes only when the controller
                // raises ChangedView.
                NaviController.GoTo(value);
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Initiates the pushing of PropertyChanged event of this instance.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void SendPropertyChanged(string propertyName)
        {
            // Without subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region DISPOSING

        protected override void ReleaseManagedResources()
        {
            // Injection may never have happened, so there may be no handler to remove.
            if (_naviController != null)
            {
                _naviController.ChangedView -= OnChangedView;
            }
            base.ReleaseManagedResources();
        }

        #endregion

        #region HANDLER

        private void OnChangedView(object sender, NavigationEventArgs e)
        {
            // Stored before the event is raised so that handlers reading CurrentTarget get the new
            // value.
            _currentTarget = e.Target;
            SendPropertyChanged("CurrentTarget");
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Wrappes the PropertyChanged passthrough from <see cref="INotifyPropertyChanged"/> implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
