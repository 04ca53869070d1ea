using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ScrumTable.UI.ViewModel.Tools.Toast;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast
{
    /// <summary>
    /// Shows the toasts of the toast screen's list, each in the template of its type.
    /// </summary>
    public class ToastPublisherControl : ItemsControl
    {
        public ToastPublisherControl(ViewModelToastScreen toastScreen)
        {
            DataContext = toastScreen;
            SetBinding(ItemsSourceProperty, new Binding("Toasts"));
            ItemTemplateSelector = new ToastItemTemplateSelector
            {
                ErrorTemplate = new DataTemplate(typeof(ToastItem)) { VisualTree = new FrameworkElementFactory(typeof(ErrorToast)) }
            };
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
