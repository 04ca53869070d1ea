using System;
using ScrumTable.UI.ViewModel.Tools.Toast;
using System.Windows.Controls;
using System.Windows;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast
{
    /// <summary>
    /// This is the TemplateSelector for the different Toast Items
    /// </summary>
    public class ToastItemTemplateSelector : DataTemplateSelector
    {
        #region Properties
        /// <summary>
        /// This is the template for Error Toasts
        /// </summary>
        public DataTemplate ErrorTemplate { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Selects the according Template
        /// </summary>
        /// <param name="item">the item to check</param>
        /// <param name="container">the container</param>
        /// <returns>return the according Template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ToastItem toast = item as ToastItem;
            if (toast != null)
            {
                switch(toast.Type)
                {
                    // Only Error toasts have a template of their own; if ErrorTemplate is not set,
                    // error toasts also fall back to the default.
                    case ToastType.Error:
                        return this.ErrorTemplate;
                }
            }

            // Returning null lets WPF fall back to its default template lookup, so any item that
            // is not a ToastItem, or a toast of any type other than Error, gets no dedicated
            // template here.
            return null;
        }

        #endregion
    }
}
