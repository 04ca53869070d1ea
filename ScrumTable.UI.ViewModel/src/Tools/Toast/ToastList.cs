/*
 * Keeps the shown toasts as an observable collection and picks out the toasts of one type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ScrumTable.UI.ViewModel.Tools.Toast
{
    /// <summary>
    /// The toasts shown on the screen.
    /// </summary>
    public class ToastList : ObservableCollection<ToastItem>
    {
        public IList<ToastItem> GetToastsByType(ToastType type)
        {
            // The matches are copied into a new list, so later changes to the collection leave the
            // result unchanged.
            return this.Where(toast => toast.Type == type).ToList();
        }
    }
}
