namespace ScrumTable.UI.ViewModel.Tools.Toast
{
    #region Using Directives

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.ComponentModel;
    using global::System.Linq;

    using global::ScrumTable.Common;

    using BL.DM.DataManagement;

    using ViewModel;

    using Bug = BL.DM.DataManagement.Bug;
    using MultipleDomainChangedEventArgs = BL.DM.DataManagement.MultipleDomainChangedEventArgs;
    using Task = BL.DM.DataManagement.Task;

    #endregion Using Directives

    /// <summary>
    ///     Toast Provider that provides synchronization errors
    /// </summary>
    public class ErrorToastProvider : ToastBaseProvider
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ErrorToastProvider" /> class.
        /// </summary>
        /// <param name="toasts">The available toasts.</param>
        public ErrorToastProvider(ToastList toasts)
            : base(toasts)
        {
            // The provider listens for the whole of its lifetime. ReleaseManagedResources detaches
            // both handlers again, so the data context does not keep this instance alive.
            ViewModelBase.ScrumDataGlobal.DataContext.SyncError += OnDataContextSyncError;
            ViewModelBase.ScrumDataGlobal.DataContext.ElementChanged += this.OnDataContextElementChanged;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        ///     Gets the <see cref="ToastType" /> of this item
        /// </summary>
        public sealed override ToastType ToastType
        {
            get
            {
                // This type is used both to read this provider's toasts and to create new ones.
                // Sealing it keeps those two uses in agreement.
                return ToastType.Error;
            }
        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        ///     Releases all managed resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // The data context may already be gone at release time. Unsubscribing is then skipped,
            // but the base release still runs.
            if (ViewModelBase.ScrumDataGlobal.DataContext != null)
            {
                ViewModelBase.ScrumDataGlobal.DataContext.SyncError -= OnDataContextSyncError;
                ViewModelBase.ScrumDataGlobal.DataContext.ElementChanged -= this.OnDataContextElementChanged;
            }

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Removes the item from the list if it was synchronized.
        /// </summary>
        /// <param name="child">The child.</param>
        private void RemoveOkElement(DomainChangedEventArgs child)
        {
            if (child.ContainsPropertyName("IsSynchronized") || child.ContainsPropertyName("IsDisposed"))
            {
                // Get toast list
                var toasts = this.Toasts.GetToastsByType(this.ToastType);

                // Itereate over all toasts
                for (var i = toasts.Count - 1; i >= 0; i--)
                {
                    // Get Item
                    var toast = toasts[i];

                    // Iterate over all items
                    var changeError = toast.GetContent<ObservableCollection<IScrumItemViewModel<DomainBase>>>();
                    // The toast holds view models created for each error, not the domain objects,
                    // so items are matched by Id. Only the first match is checked, even if the
                    // same Id appears twice.
                    var element = changeError.FirstOrDefault(x => x.Id == child.ChangedElement.Id);
                    if (element != null)
                    {
                        // A change to IsSynchronized or IsDisposed is not enough. The item stays
                        // listed unless its domain object is now synchronized or disposed.
                        if (element.Original.IsSynchronized || ((IDisposableObject)element.Original).IsDisposed)
                        {
                            // Remove from array
                            changeError.Remove(element);
                        }
                    }

                    // This check runs for every toast of this type, so any toast that is already
                    // empty is removed as well, even when the changed element was not in it.
                    if (changeError.Count == 0)
                    {
                        // Remove toast if count == 0
                        this.Toasts.Remove(toast);
                    }
                }
            }
        }

        /// <summary>
        /// Cleans the disposed.
        /// </summary>
        private void CleanDisposed()
        {
            // Get toasts by type
            var toasts = this.Toasts.GetToastsByType(this.ToastType);

            if (toasts.Count > 0)
            {
                // Iterate over all toasts
                var toastArray = toasts.ToArray();
                // The loop runs over a copied array so that removing a toast does not disturb the
                // enumeration.
                foreach (var toast in toastArray)
                {
                    // Iterate over all items
                    var errorItem = toast.GetContent<ObservableCollection<IScrumItemViewModel<DomainBase>>>();
                    // The items are copied for the same reason, because errorItem is changed
                    // inside the loop.
                    var errorItemArray = errorItem.ToArray();
                    foreach (var item in errorItemArray)
                    {
                        // This checks whether the view model itself is disposed. The earlier check
                        // in RemoveOkElement looks at the domain object instead.
                        if (((IDisposableObject)(object)item).IsDisposed)
                        {
                            // Remove Item
                            errorItem.Remove(item);
                        }
                    }

                    // Remove toast
                    if (toast.GetContent<ObservableCollection<IScrumItemViewModel<DomainBase>>>().Count == 0)
                    {
                        // Remove Toast
                        this.Toasts.Remove(toast);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the ElementChanged event of the DataContext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnDataContextElementChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check if it contains child
            if (e is MultipleDomainChangedEventArgs)
            {
                // Iterate over all
                var cmEvent = (MultipleDomainChangedEventArgs)e;
                // Each child of a batched change is handled on its own. The disposed sweep runs
                // once afterwards, for every kind of change.
                foreach (var child in cmEvent.Children)
                {
                    this.RemoveOkElement(child);
                }
            }
            else
            {
                // Any event that is not a batch must be a DomainChangedEventArgs, or the cast
                // throws.
                this.RemoveOkElement((DomainChangedEventArgs)e);
            }

            // Clean all disposed
            this.CleanDisposed();
        }

        /// <summary>
        /// Handles the SyncError event of the DataContext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DomainSyncErrorArgs" /> instance containing the event data.</param>
        private void OnDataContextSyncError(object sender, DomainSyncErrorArgs e)
        {
            // Check if it could be ignored
            if (e.ErrorInfo.Count == 0 && e.IsUnkown
                && (e.ErrorItem == null || e.ErrorItem.SynchronizationErrors == null
                    || e.ErrorItem.SynchronizationErrors.Count == 0))
            {
                // The event is dropped only when it has no error info, its cause is unknown, and
                // the item carries no synchronization errors. If any one of these holds, a toast
                // is still considered.
                return;
            }

            // Create View Model
            IScrumItemViewModel<DomainBase> viewModel = null;
            // Only tasks, user stories and bugs get a view model. Errors on any other item, or
            // with no item, never produce a toast.
            if (e.ErrorItem is Task)
            {
                viewModel = new TaskViewModel((Task)e.ErrorItem);
            }
            else if (e.ErrorItem is UserStory)
            {
                viewModel = new UserStoryViewModel((UserStory)e.ErrorItem);
            }
            else if (e.ErrorItem is Bug)
            {
                viewModel = new BugViewModel((Bug)e.ErrorItem);
            }

            // Check not null
            if (viewModel != null)
            {
                // First get a precondition Sync Error
                var fieldError = viewModel.SynchronizationErrors.FirstOrDefault(x => x.FieldErrorReason != DomainSyncErrorReason.Unknown);
                // This sets the grouping priority, which becomes the toast title. The first field
                // error reason name comes first, then the message of the first other error, then
                // "Others". For example, one item with two different field reasons is listed only
                // under the first one.
                if (fieldError != null)
                {
                    // Add
                    this.AddErrorToList(fieldError.FieldErrorReason.ToString(), viewModel);
                }
                else
                {
                    var others = viewModel.SynchronizationErrors.FirstOrDefault(
                        x => x.FieldErrorReason == DomainSyncErrorReason.Unknown);
                    if (others != null)
                    {
                        this.AddErrorToList(others.Error.Message, viewModel);
                    }
                    else
                    {
                        // Set others 
                        this.AddErrorToList("Others", viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the error to the list.
        /// </summary>
        /// <param name="massage">The massage/key title.</param>
        /// <param name="item">The item that caused the error.</param>
        private void AddErrorToList(string massage, IScrumItemViewModel<DomainBase> item)
        {
            // Get toast item
            var toast = this.Toasts.FirstOrDefault(toastItem => toastItem.TitleKey == massage);
            // The lookup matches the title across all toasts, not just error toasts, and takes the
            // first toast it finds.
            if (toast == null)
            {
                // The same collection instance is passed into the toast. Adding the item after the
                // toast is registered still shows it, because the toast reads this collection.
                var list = new ObservableCollection<IScrumItemViewModel<DomainBase>>();

                // Add toast item
                toast = new ToastItem(massage, this.ToastType, list);

                // Add to list
                this.Toasts.Add(toast);

                // Add the item
                list.Add(item);
            }
            else
            {
                // Check if contains the item
                if (!toast.GetContent<ObservableCollection<IScrumItemViewModel<DomainBase>>>().Contains(item))
                {
                    // Contains relies on the view model's equality. Duplicates are skipped only
                    // when that equality recognises the item.
                    toast.GetContent<ObservableCollection<IScrumItemViewModel<DomainBase>>>().Add(item);
                }
            }
        }

        #endregion Methods
    }
}
