using System.Windows;
using System.Windows.Controls;
using ScrumTable.Common;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.ViewModel;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The base of the program's screens and panels: a user control over a view model that is
    /// disposed when the screen is left.
    /// </summary>
    public class ScrumUserControl : UserControl, IDisposableObject
    {
        /// <summary>
        /// The view model the control shows; it is the control's data context.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return DataContext as ViewModelBase; }
            set { DataContext = value; }
        }

        /// <summary>
        /// The configuration of the screens' elements, from the program's container.
        /// </summary>
        public ElementManager ElementManager
        {
            get { return ((IAppScreen)Application.Current.MainWindow).Container.Resolve<ElementManager>(); }
        }

        /// <summary>
        /// The program's settings, from the program's container.
        /// </summary>
        public ConfigManager ConfigManager
        {
            get { return ((IAppScreen)Application.Current.MainWindow).Container.Resolve<ConfigManager>(); }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            ReleaseManagedResources();
        }

        /// <summary>
        /// Releases what the control holds; the control no longer shows its view model.
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
            DataContext = null;
        }
    }
}
