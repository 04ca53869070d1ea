/*
 * Mirrors a DomainCollection as a bindable collection of view models. Fill builds one view model
 * per domain object through the given factory, orders them by the sorter if one was given, and
 * subscribes to the source's change event. Later changes arrive in OnSourceCollectionChanged,
 * which inserts, removes or rebuilds through Fill. Dispose unsubscribes and disposes the view
 * models that implement IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;

namespace ScrumTable.UI.ViewModel.Data
{
    /// <summary>
    /// The view models of the objects of a domain collection, kept in step with it and in the
    /// order of the given sorter.
    /// </summary>
    public class ObservableDomainCollection<TViewModel, TDomain> : ObservableCollection<TViewModel>, IDisposable
        where TViewModel : IViewModelData<TDomain>
        where TDomain : DomainBase, new()
    {
        /// <summary>
        /// Null keeps source order: Fill adds items as they come and new ones go to the end.
        /// </summary>
        private readonly IComparer<TViewModel> _sorter;
        private DomainCollection<TDomain> _source;
        private Func<TDomain, TViewModel> _create;

        public ObservableDomainCollection()
        {
        }

        public ObservableDomainCollection(IComparer<TViewModel> sorter, ScrumViewModelData scrumData)
        {
            _sorter = sorter;
            ScrumData = scrumData;
        }

        public ScrumViewModelData ScrumData { get; private set; }

        /// <summary>
        /// Shows the objects of the domain collection, and follows its changes from now on.
        /// </summary>
        public void Fill(DomainCollection<TDomain> source, Func<TDomain, TViewModel> create)
        {
            PreCondition.AssertNotNull(source, "source");
            PreCondition.AssertNotNull(create, "create");

            // Detaches from any earlier source first, so a refill, including the one a Reset
            // triggers, never leaves two handlers on one collection.
            Unsubscribe();
            _source = source;
            _create = create;
            Clear();
            IEnumerable<TViewModel> items = source.Select(create);
            // OrderBy is stable, so items the sorter ranks equal keep their source order.
            foreach (TViewModel item in (_sorter == null) ? items : items.OrderBy(item => item, _sorter))
            {
                Add(item);
            }
            _source.CollectionChanged += OnSourceCollectionChanged;
        }

        public void Dispose()
        {
            Unsubscribe();
            foreach (IDisposable item in this.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }

        private void Unsubscribe()
        {
            if (_source != null)
            {
                _source.CollectionChanged -= OnSourceCollectionChanged;
            }
        }

        private void OnSourceCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            TDomain changed = e.ChangedItem as TDomain;
            switch (e.Action)
            {
                case DomainCollectionChangedAction.Add:
                    // Skips an object that already has a view model, so a repeated Add
                    // notification does not duplicate it.
                    if (changed != null && !this.Any(item => item.Original == changed))
                    {
                        Insert(GetInsertIndex(_create(changed)), _create(changed));
                    }
                    break;
                case DomainCollectionChangedAction.Remove:
                case DomainCollectionChangedAction.Move:
                    // ToList copies the matches first, because removing items while enumerating
                    // this collection would throw.
                    foreach (TViewModel item in this.Where(item => item.Original == changed).ToList())
                    {
                        Remove(item);
                    }
                    break;
                case DomainCollectionChangedAction.Reset:
                    Fill(_source, _create);
                    break;
            }
        }

        private int GetInsertIndex(TViewModel toInsert)
        {
            if (_sorter == null)
            {
                return Count;
            }
            int index = 0;
            // Linear scan past every item that compares less or equal, so a new item goes after
            // its equals; e.g. keys 1, 3, 3, 5 and a new 3 give index 3.
            while (index < Count && _sorter.Compare(this[index], toInsert) <= 0)
            {
                ++index;
            }
            return index;
        }
    }
}
