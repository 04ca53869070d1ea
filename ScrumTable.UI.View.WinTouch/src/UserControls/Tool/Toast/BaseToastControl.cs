/*
 * Lets a derived toast dismiss itself on a mouse press or a touch by removing its DataContext item
 * from the ToastList shown by the nearest enclosing ToastPublisherControl.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel.Tools.Toast;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast
{
    /// <summary>
    /// The base of the toasts: touching a toast's message dismisses it.
    /// </summary>
    public class BaseToastControl : UserControl
    {
        protected void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = Dismiss();
        }

        protected void OnItemTouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = Dismiss();
        }

        private bool Dismiss()
        {
            var publisher = this.FindVisualParent<ToastPublisherControl>();
            var toasts = (publisher == null) ? null : publisher.ItemsSource as ToastList;
            var toast = DataContext as ToastItem;
            // The event counts as handled only when the item was removed; with no publisher, no
            // ToastList or no ToastItem, it passes on.
            return toasts != null && toast != null && toasts.Remove(toast);
        }
    }
}
