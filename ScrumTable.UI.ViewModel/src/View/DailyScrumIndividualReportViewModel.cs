using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config.ElementManagement;

namespace ScrumTable.UI.ViewModel.View
{
    /// <summary>
    /// The daily scrum report of one member after the other: for each state of the board the
    /// work items of the current member, and the ones nobody is assigned to.
    /// </summary>
    public class DailyScrumIndividualReportViewModel : DynamicUiBase
    {
        private ObservableCollection<IScrumItemViewModel<DomainBase>>[] _collections;
        private TargetConfig _config;
        private MemberViewModel _currentMember;

        /// <summary>
        /// Two collections per state, in the order of States: the current member's items, then
        /// the unassigned ones.
        /// </summary>
        public override ObservableCollection<IScrumItemViewModel<DomainBase>>[] Collections
        {
            get
            {
                if (ScrumData.CurrentIteration == null || _collections == null)
                {
                    return null;
                }
                int i = 0;
                foreach (ScrumState state in States)
                {
                    _collections[i] = SetTaskOnList(state, ref _collections[i], ScrumData, item => CurrentMember != null && item.AssignedMember == CurrentMember.Original);
                    _collections[i + 1] = SetTaskOnList(state, ref _collections[i + 1], ScrumData, item => item.AssignedMember == null);
                    i += 2;
                }
                return _collections;
            }
        }

        public override TargetConfig Config
        {
            get { return _config; }
            set
            {
                _config = value;
                _collections = new ObservableCollection<IScrumItemViewModel<DomainBase>>[ElementManager.CalcMaxStatesForTarget(value) * 2];
            }
        }

        public override IEnumerable<ScrumState> States
        {
            get { return ElementManager.GetStates(Config); }
        }

        /// <summary>
        /// The members of the current project, who report one after the other.
        /// </summary>
        public IEnumerable<MemberViewModel> Members
        {
            get { return (ScrumData.CurrentProject == null) ? new MemberViewModel[0] : ScrumData.CurrentProject.Members.Select(member => new MemberViewModel(member)).ToList(); }
        }

        /// <summary>
        /// The member who reports now.
        /// </summary>
        public MemberViewModel CurrentMember
        {
            get { return _currentMember; }
            set
            {
                _currentMember = value;
                RefreshLists();
                SendPropertyChanged("CurrentMember");
            }
        }

        protected override void OnContextElementChanged(object sender, PropertyChangedEventArgs e)
        {
            var args = e as DomainChangedEventArgs;
            if (args != null && args.ContainsPropertyNames("State", "AssignedMember", "Priority", "Ranking"))
            {
                RefreshLists();
            }
        }

        protected override void OnContextCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            RefreshLists();
        }
    }
}
