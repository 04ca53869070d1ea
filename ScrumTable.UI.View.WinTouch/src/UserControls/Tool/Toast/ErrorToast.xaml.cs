using System.Windows;
using System.Windows.Input;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast
{
    public partial class ErrorToast
    {
        #region Constructors (1) 

        /// <summary>
        /// The toast lists the items of its content; touching one opens its back side.
        /// </summary>
        public ErrorToast()
        {
            InitializeComponent();
        }

        #endregion Constructors 
        #region Methods (2) 

        private void OnItemActivateMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is not an IScrumItemViewModel<DomainBase>, item is null and is
            // passed on as is.
            IScrumItemViewModel<DomainBase> item = (sender as FrameworkElement).DataContext as IScrumItemViewModel<DomainBase>;

            ScrumItemControlBack.ShowItem(item, e.GetPosition(Application.Current.MainWindow));
            // Marked handled so the press that opens the item goes no further up the tree.
            e.Handled = true;
        }

        private void OnItemActivateTouchDown(object sender, TouchEventArgs e)
        {
            IScrumItemViewModel<DomainBase> item = (sender as FrameworkElement).DataContext as IScrumItemViewModel<DomainBase>;

            // Touch position is taken relative to the main window, as on the mouse path.
            ScrumItemControlBack.ShowItem(item, e.GetTouchPoint(Application.Current.MainWindow).Position);
            e.Handled = true;
        }

        #endregion Methods 
    }
}
