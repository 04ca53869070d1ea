/*
 * Builds, for each board state, an observable list of view models for the current iteration's
 * bugs, stories and tasks, choosing the kinds from the target config's flags. SetTaskOnList
 * creates a list on the first call for a slot and reuses it afterwards. When it creates a list, it
 * registers the list's default collection view with a filter that defers to the scrum data.
 * Assigning ScrumData subscribes to context and filter events: a filter change re-runs every
 * registered view, while collection and iteration changes raise a Collections notification so
 * bound views read the lists again. ScrumData and Config must be set before any list is built, and
 * disposal detaches the handlers and filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Unity;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Extension;

namespace ScrumTable.UI.ViewModel
{
    public abstract class DynamicUiBase : ViewModelBase
    {
        /// <summary>
        /// Container for views to refresh when filter change.
        /// </summary>
        private readonly List<ICollectionView> _views = new List<ICollectionView>( 5 );

        private ScrumViewModelData _scrumData;

        public abstract ObservableCollection<IScrumItemViewModel<DomainBase>>[] Collections { get; }

        /// <summary>
        /// Scrum context for the view model.
        /// </summary>
        [Dependency]
        public ConfigManager ConfigManager { get; set; }

        /// <summary>
        /// Gets or sets the scrum data context.
        /// </summary>
        [Dependency]
        public ScrumViewModelData ScrumData
        {
            get { return _scrumData; }
            set
            {
                // Handlers attach to the assigned instance and are detached, in
                // ReleaseManagedResources, from the instance held at disposal time.
                _scrumData = value;

                ScrumData.DataContext.ElementChanged += OnContextElementChanged;
                ScrumData.DataContext.CollectionChanged += OnContextCollectionChanged;
                ScrumData.PropertyChanged += OnScrumDataPropertyChanged;
            }
        }

        /// <summary>
        /// List of state to show
        /// </summary>
        public abstract IEnumerable<ScrumState> States { get; }

        /// <summary>
        /// Gets or sets the targeted config for the view model.
        /// </summary>
        public virtual TargetConfig Config { get; set; }

        /// <summary>
        /// Collects the matching items for one state and writes them into the list passed by
        /// reference. A null slot gets a new list whose default view is filtered and tracked in
        /// _views, while an existing list keeps its instance and view and receives the fresh items
        /// through UnionToLeft. The optional whereClause narrows every kind of item selected.
        /// </summary>
        protected ObservableCollection<IScrumItemViewModel<DomainBase>> SetTaskOnList(ScrumState state, ref ObservableCollection<IScrumItemViewModel<DomainBase>> listTasks, ScrumViewModelData scrumData, Predicate<ScrumItemBase> whereClause = null)
        {   
            var tmp = new List<IScrumItemViewModel<DomainBase>>();
            // With bugs and stories both enabled, iteration-level bugs are shown and bugs nested
            // in stories are added only when tasks are also enabled; with bugs alone, only the
            // nested bugs are used. E.g. IsBug, IsStory and IsTask all true give iteration bugs,
            // nested bugs, stories and tasks.
            if (Config.IsBug)
            {
                if (Config.IsStory)
                {
                    tmp.AddRange(SelectBugByStateAsUserStory( state, whereClause ));
                    if (Config.IsTask)
                        tmp.AddRange(SelectBugByState(state, whereClause));
                }
                else
                    tmp.AddRange((SelectBugByState( state, whereClause )));
            }

            if (Config.IsStory)
            {
                tmp.AddRange( SelectStoryByState( state, whereClause ) );
            }
            if (Config.IsTask)
                tmp.AddRange(SelectTasksByState( state, whereClause ));

            // Only a newly created list gets a view and filter here, so each list's view is added
            // to _views once.
            if (listTasks == null)
            {
                listTasks = new ObservableCollection<IScrumItemViewModel<DomainBase>>( tmp );
                var view = CollectionViewSource.GetDefaultView( listTasks );
                view.Filter = view.Filter = Filter;
                _views.Add(view);
            }
            else
                listTasks.UnionToLeft(new ObservableCollection<IScrumItemViewModel<DomainBase>>(tmp));

            // Sorting runs after the items are added, on every call, whether the list is new or
            // reused.
            listTasks.SortDomainItems();

            return listTasks;
        }

        /// <summary>
        /// Filter method for collections, to only show allowed items.
        /// </summary>
        private bool Filter( object item )
        {
            // A change of this filter only shows in the views through the Refresh calls in
            // OnScrumDataPropertyChanged.
            return _scrumData.ContainsFilter( item );
        }

        /// <summary>
        /// Select <see cref="Task" /> of all user stories for a specific state.
        /// </summary>
        public IEnumerable<IScrumItemViewModel<DomainBase>> SelectTasksByState( ScrumState state, Predicate<ScrumItemBase> predicate = null )
        {
            predicate = GetDefaultWherePredicate( predicate );
            // The query is lazy and builds new TaskViewModel wrappers each time it is enumerated;
            // it reaches only tasks held in the current iteration's stories.
            var result = ScrumData.CurrentIteration.Stories
                                  .SelectMany(x => x.Tasks, ( x, y ) => new { x, y } )
                                  .Where( c => c.y.State == state && predicate( c.y ) )
                                  .Select( c => (IScrumItemViewModel<DomainBase>)new TaskViewModel( c.y ) );
            return result;
        }

        public IEnumerable<IScrumItemViewModel<DomainBase>> SelectStoryByState( ScrumState state, Predicate<ScrumItemBase> predicate = null )
        {
            predicate = GetDefaultWherePredicate( predicate );
            var result = ScrumData.CurrentIteration.Stories
                                  .Where( x => x.State == state && predicate( x ) )
                                  .Select( x => (IScrumItemViewModel<DomainBase>)new UserStoryViewModel( x ) );
            return result;
        }

        public IEnumerable<IScrumItemViewModel<DomainBase>> SelectBugByState( ScrumState state, Predicate<ScrumItemBase> predicate = null )
        {
            predicate = GetDefaultWherePredicate( predicate );
            // Unlike SelectBugByStateAsUserStory, this reaches bugs held inside stories rather
            // than the iteration's own bug list.
            var result = ScrumData.CurrentIteration.Stories.SelectMany(x => x.Bugs, (x, y) => new { x, y })
                .Where(c => c.y.State == state && predicate(c.y)).Select(c => (IScrumItemViewModel<DomainBase>)new BugViewModel(c.y));
            return result;
        }

        public IEnumerable<IScrumItemViewModel<DomainBase>> SelectBugByStateAsUserStory(ScrumState state, Predicate<ScrumItemBase> predicate = null)
        {
            predicate = GetDefaultWherePredicate(predicate);
            var result = ScrumData.CurrentIteration.Bugs
                .Where(x => x.State == state && predicate(x))
                .Select(x => (IScrumItemViewModel<DomainBase>)new BugViewModel(x));
            return result;
        }

        private static Predicate<ScrumItemBase> GetDefaultWherePredicate(Predicate<ScrumItemBase> predicate)
        {
            // A null filter becomes one that accepts every item, so the queries can always invoke
            // it.
            predicate = predicate ?? (x => true);
            return predicate;
        }

        protected override void ReleaseManagedResources()
        {
            ScrumData.DataContext.ElementChanged -= OnContextElementChanged;
            ScrumData.DataContext.CollectionChanged -= OnContextCollectionChanged;
            ScrumData.PropertyChanged -= OnScrumDataPropertyChanged;

            // Remove the filter of all collections view
            foreach (var view in _views)
            {
                // Clearing the filters drops the views' references to this instance's Filter
                // method.
                view.Filter = null;
            }

            base.ReleaseManagedResources();
        }

        protected virtual void RefreshLists()
        {
            // Raising Collections makes bindings read the getter again, which in
            // DynamicUiBoardViewModel rebuilds the lists.
            SendPropertyChanged("Collections");
        }

        protected virtual void OnContextElementChanged( object sender, PropertyChangedEventArgs e )
        {
        }

        protected virtual void OnContextCollectionChanged( object sender, DomainCollectionChangedEventArgs e )
        {
            RefreshLists();
        }

        /// <summary>
        /// Callback callback from <see cref="ScrumData" /> when a property has changed.
        /// </summary>
        protected virtual void OnScrumDataPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // A filter change only re-evaluates the existing views, while an iteration change
            // needs the lists themselves rebuilt.
            if (e.PropertyName == "Filter" && ScrumData != null)
            {
                foreach (var view in _views)
                {
                    view.Refresh();
                }
            }
            else if (e.PropertyName == "CurrentIteration")
            {
                RefreshLists();
            }
        }
    }
}
