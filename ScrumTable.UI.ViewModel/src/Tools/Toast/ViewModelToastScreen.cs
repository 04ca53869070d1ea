using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ScrumTable.UI.ViewModel.Tools.Toast
{
    /// <summary>
    /// Holds the toasts shown on screen and the providers that publish into them, and reports
    /// whether any error toast is present.
    /// </summary>
    public class ViewModelToastScreen : ViewModelBase
    {
        /// <summary>
        /// Toasts to show.
        /// </summary>
        private readonly ToastList _toasts = new ToastList();

        /// <summary>
        /// Toasts publisher.
        /// </summary>
        private readonly List<ToastBaseProvider> _providers = new List<ToastBaseProvider>();

        /// <summary>
        /// Gets list of toasts to show.
        /// </summary>
        public ToastList Toasts { get { return _toasts; } }

        /// <summary>
        /// True when the list is empty or holds no error toasts.
        /// </summary>
        public bool HasNoError { get { return _toasts.Count( x => x.Type == ToastType.Error ) == 0; } }

        public ViewModelToastScreen()
        {
            // Any change to the toast list may alter HasNoError, so it is re-raised on every
            // change.
            _toasts.CollectionChanged += OnToastsCollectionChanged;
        }

        public void AddErrorPublisher()
        {
            // There is one error provider, on the current data context; one from an earlier
            // connection is replaced.
            RemovePublisher( ToastType.Error );
            _providers.Add( new ErrorToastProvider( Toasts ) );
        }
        public void RemovePublisher( ToastType type )
        {
            // Removes only the first provider of the given type, disposing it before taking it out
            // of the list.
            var providerToRemove = _providers.FirstOrDefault( item => item.ToastType == type );
            if (providerToRemove != null)
            {
                providerToRemove.Dispose();
                _providers.Remove( providerToRemove );
            }
        }

        /// <summary>
        /// Called when view model is disposing.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _toasts.CollectionChanged -= OnToastsCollectionChanged;
            foreach (var provider in _providers)
            {
                provider.Dispose();
            }

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Called when toasts collections is modified.
        /// </summary>
        private void OnToastsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            SendPropertyChanged( "HasNoError" );
        }
    }
}
