using ScrumTable.Common;

namespace ScrumTable.UI.ViewModel.Tools.Toast
{
    /// <summary>
    /// Publishes the toasts of one type into the list of toasts.
    /// </summary>
    public abstract class ToastBaseProvider : ViewModelBase
    {
        protected ToastBaseProvider(ToastList toasts)
        {
            PreCondition.AssertNotNull(toasts, "toasts");
            Toasts = toasts;
        }

        public abstract ToastType ToastType { get; }

        protected ToastList Toasts { get; private set; }
    }
}
