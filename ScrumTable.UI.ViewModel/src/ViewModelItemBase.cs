using System;
using System.Collections.Generic;
using System.ComponentModel;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.UI.ViewModel.Dynamic;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// The view of a user story, task or bug: its values, passed through to the domain object
    /// and saved, and the changes of the domain object passed on.
    /// </summary>
    public abstract class ViewModelItemBase<T> : ViewModelBase, IScrumItemViewModel<T> where T : ScrumItemBase
    {
        private bool _isPlacedOnScrumPoker;

        protected ViewModelItemBase(T original)
        {
            PreCondition.AssertNotNull(original, "original");
            Original = original;
            Original.PropertyChanged += OnOriginalPropertyChanged;
        }

        public T Original { get; private set; }

        public string Id
        {
            get { return Original.Id; }
        }

        public string Name
        {
            get { return Original.Name; }
            set
            {
                Original.Name = value;
                Save();
            }
        }

        public string BackEndId
        {
            get { return Original.BackEndId; }
        }

        public object this[string name]
        {
            get { return Original[name]; }
            set
            {
                Original[name] = value;
                Save();
            }
        }

        public string Description
        {
            get { return Original.Description; }
            set
            {
                Original.Description = value;
                Save();
            }
        }

        public double? Ranking
        {
            get { return Original.Ranking; }
            set
            {
                Original.Ranking = value;
                Save();
            }
        }

        public ScrumState State
        {
            get { return Original.State; }
            set
            {
                Original.State = value;
                Save();
            }
        }

        /// <summary>
        /// The value the item is ordered by in lists.
        /// </summary>
        public virtual double? Sorting
        {
            get { return Ranking; }
        }

        public MemberViewModel AssignedMember
        {
            get { return (Original.AssignedMember == null) ? null : new MemberViewModel(Original.AssignedMember); }
            set
            {
                Original.AssignedMember = (value == null) ? null : value.Original;
                Save();
            }
        }

        public bool IsPlacedOnScrumPoker
        {
            get { return _isPlacedOnScrumPoker; }
            set
            {
                _isPlacedOnScrumPoker = value;
                SendPropertyChanged("IsPlacedOnScrumPoker");
            }
        }

        public DomainCollection<Attachment> Attachments
        {
            get { return Original.Attachments; }
        }

        public IList<DomainSyncErrorInfo> SynchronizationErrors
        {
            get { return Original.SynchronizationErrors; }
        }

        /// <summary>
        /// Tells whether the workflow lets the item move to a state.
        /// </summary>
        public Predicate<object> CanChangeStateTo
        {
            get { return state => state is ScrumState && Original.CanChangeState((ScrumState)state); }
        }

        /// <summary>
        /// The values of its own that the program's value resolver gives the item, if it has one.
        /// </summary>
        public object CustomFields
        {
            get
            {
                IDynamicValueResolver resolver = DynamicValueResolverLoader.TryGetDynamicValueResolver();
                return (resolver == null) ? null : resolver.GetOtherAttributs(Original);
            }
        }

        public void Save()
        {
            Original.Save();
        }

        /// <summary>
        /// Whether an item of the view model type may be dropped on a state: only where its
        /// workflow allows the move.
        /// </summary>
        protected static CanDropResult CanChangeStateResult<TViewModel>(object item, ScrumState state) where TViewModel : class
        {
            IScrumItemViewModel<ScrumItemBase> viewModel = item as TViewModel as IScrumItemViewModel<ScrumItemBase>;
            if (viewModel == null || state == null)
            {
                return CanDropResult.None;
            }
            return viewModel.Original.CanChangeState(state) ? CanDropResult.CanDrop : CanDropResult.WorkflowReason;
        }

        protected override void ReleaseManagedResources()
        {
            Original.PropertyChanged -= OnOriginalPropertyChanged;
            base.ReleaseManagedResources();
        }

        private void OnOriginalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SendPropertyChanged(e.PropertyName);
            // The fields of the item's back read the values through the indexer.
            SendPropertyChanged("Item[]");
        }
    }
}
