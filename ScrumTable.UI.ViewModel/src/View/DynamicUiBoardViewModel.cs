/*
 * Supplies the board columns: one list per state configured for the target, rebuilt from the
 * current iteration each time Collections is read, or null when there is no iteration.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Unity;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config.ElementManagement;

namespace ScrumTable.UI.ViewModel.View
{
    /// <summary>
    /// This class aims to create collections for board view depending of the configuration (how much panel and their state.
    /// </summary>
    public class DynamicUiBoardViewModel : DynamicUiBase
    {
        private ObservableCollection<IScrumItemViewModel<DomainBase>>[] _collections;
        private TargetConfig _config;

        /// <summary>
        /// Collection to use with the current configuration.
        /// </summary>
        public override ObservableCollection<IScrumItemViewModel<DomainBase>>[] Collections
        {
            get
            {
                if (ScrumData.CurrentIteration!= null)
                {
                    var i = 0;
                    foreach (var state in States)
                    {
                        // Passing the array slot by reference lets SetTaskOnList create the list
                        // on first use and store it in the slot; the assignment repeats that
                        // store.
                        _collections[i] = SetTaskOnList( state, ref _collections[i], ScrumData );
                        i++;
                    }
                    return _collections;
                }

            return null;
            }
        }

        public override TargetConfig Config
        {
            get { return _config; }
            // A new config replaces the array with one sized for its states, so lists built for
            // the previous config are no longer returned.
            set { _config = value; _collections = new ObservableCollection<IScrumItemViewModel<DomainBase>>[ElementManager.CalcMaxStatesForTarget( value )]; }
        }

        /// <summary>
        /// List of state from config to show.
        /// </summary>
        public override IEnumerable<ScrumState> States { get { return ElementManager.GetStates( Config ); } }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        protected override void OnContextElementChanged( object sender, PropertyChangedEventArgs e )
        {
            var args = e as DomainChangedEventArgs;
            // Edits to other properties leave the lists as they are; a change to any of these
            // three reruns the state selection and the sort.
            if (args != null && args.ContainsPropertyNames( "State", "Priority", "Ranking" ))
            {
                RefreshLists();
            }
        }

        protected override void OnContextCollectionChanged( object sender, DomainCollectionChangedEventArgs e )
        {
            RefreshLists();
        }
    }
}
