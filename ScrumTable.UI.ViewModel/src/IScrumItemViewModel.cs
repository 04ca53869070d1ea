/*
 * Shared surface for view models of scrum items such as user stories and bugs. It adds workflow
 * state, ranking, assignment, attachments and sync errors to IViewModelData, and it is disposable.
 */
using System;
using System.Collections.Generic;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel
{
    public interface IScrumItemViewModel<out T> : IViewModelData<T>, IDisposable where T : DomainBase
    {
        /// <summary>
        /// The predicate is applied to a candidate target to decide whether the state may change to
        /// it.
        /// </summary>
        Predicate<object> CanChangeStateTo
        {
            get;
        }

        object CustomFields
        {
            get;
        }

        string Name
        {
            get;
        }

        /// <summary>
        /// Passed along with Ranking whenever item lists are sorted by stack rank.
        /// </summary>
        string BackEndId
        {
            get;
        }

        /// <summary>
        /// Reads and writes a field by its name.
        /// </summary>
        object this[string name]
        {
            get;
            set;
        }

        string Description
        {
            get;
        }

        /// <summary>
        /// Nullable sort key for stack-rank ordering, read by SortDomainItems.
        /// </summary>
        double? Ranking
        {
            get;
            set;
        }

        ScrumState State
        {
            get;
            set;
        }

        double? Sorting
        {
            get;
        }

        MemberViewModel AssignedMember
        {
            get;
            set;
        }

        bool IsPlacedOnScrumPoker
        {
            get;
            set;
        }

        DomainCollection<Attachment> Attachments
        {
            get;
        }

        IList<DomainSyncErrorInfo> SynchronizationErrors
        {
            get;
        }
    }
}
