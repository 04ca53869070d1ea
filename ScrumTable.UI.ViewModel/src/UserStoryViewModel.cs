/*
 * Wraps user stories and bugs for the board: story points and severity pass through to the domain
 * object, and each set saves at once. Each class has a CanChangeState delegate bound to its own
 * view model type for drop checks. Two wrappers of one domain item compare as equal and give the
 * same hash code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;

namespace ScrumTable.UI.ViewModel
{
    public class UserStoryViewModel : ViewModelItemBase<UserStory>
    {
        /// <summary>
        /// Gives None for any object that is not a UserStoryViewModel, and otherwise asks the
        /// story's workflow.
        /// </summary>
        public static readonly Func<object, ScrumState, CanDropResult> CanChangeState = CanChangeStateResult<UserStoryViewModel>;

        public UserStoryViewModel(UserStory userStory)
            : base(userStory)
        {
        }

        /// <summary>
        /// View state only: it is neither written to the domain object nor saved.
        /// </summary>
        private bool _isExpaned;

        /// <summary>
        /// Whether the story shows its tasks and bugs on the board.
        /// </summary>
        public bool IsExpaned
        {
            get { return _isExpaned; }
            set
            {
                _isExpaned = value;
                SendPropertyChanged("IsExpaned");
            }
        }

        public double? StoryPoints
        {
            get { return Original.StoryPoints; }
            set
            {
                Original.StoryPoints = value;
                Save();
            }
        }

        public DomainCollection<Task> Tasks
        {
            get { return Original.Tasks; }
        }

        public DomainCollection<Bug> Bugs
        {
            get { return Original.Bugs; }
        }

        /// <summary>
        /// Orders stories by their ranking (stories without one last), then by back-end id.
        /// </summary>
        public static IComparer<UserStoryViewModel> GetStackRankSorter(bool isDescending)
        {
            return Comparer<UserStoryViewModel>.Create((left, right) =>
                {
                    // Nullable.Compare puts null before any value, so negating it where either
                    // ranking is missing sends unranked stories last in both directions: left null
                    // and right 3 gives -1, turned into 1. Two nulls give 0 and fall through to
                    // the id. With both ranked, 2 against 5 gives -1 ascending and 1 descending.
                    int result = Nullable.Compare(left.Ranking, right.Ranking);
                    if (!left.Ranking.HasValue || !right.Ranking.HasValue)
                    {
                        result = -result;
                    }
                    else if (isDescending)
                    {
                        result = -result;
                    }
                    // Ties are always broken by the ordinal order of BackEndId, ascending even
                    // when isDescending is true.
                    return (result != 0) ? result : string.CompareOrdinal(left.BackEndId, right.BackEndId);
                });
        }

        public override bool Equals(object obj)
        {
            UserStoryViewModel other = obj as UserStoryViewModel;
            // Equality follows the wrapped domain object, and GetHashCode uses that same object,
            // so lists and sets treat two wrappers of one item as one.
            return other != null && other.Original == Original;
        }

        public override int GetHashCode()
        {
            return Original.GetHashCode();
        }
    }

    public class BugViewModel : ViewModelItemBase<Bug>
    {
        /// <summary>
        /// Gives None for any object that is not a BugViewModel.
        /// </summary>
        public static readonly Func<object, ScrumState, CanDropResult> CanChangeState = CanChangeStateResult<BugViewModel>;

        public BugViewModel(Bug bug)
            : base(bug)
        {
        }

        /// <summary>
        /// The place of the bug's severity among the severities the field offers, from 1; 0 where
        /// the severity is none of them.
        /// </summary>
        public int SeverityIndex
        {
            get
            {
                DomainMeta severityField = Original.ItemType.FieldMeta.TryGetByName("Severity");
                // The suggested values are turned into strings so that IndexOf can match them
                // against the string Severity. With values A, B and C and a severity of B, IndexOf
                // gives 1 and the result is 2. An unlisted severity gives -1 + 1 = 0, and so does
                // an item type with no Severity field, whose list is empty.
                var severities = (severityField == null) ? new List<object>() : severityField.SuggestedValues.Cast<object>().Select(value => System.Convert.ToString(value)).Cast<object>().ToList();
                return severities.IndexOf(Severity) + 1;
            }
        }

        public string Severity
        {
            get { return Original.Severity; }
            set
            {
                Original.Severity = value;
                Save();
            }
        }

        public override bool Equals(object obj)
        {
            BugViewModel other = obj as BugViewModel;
            return other != null && other.Original == Original;
        }

        public override int GetHashCode()
        {
            return Original.GetHashCode();
        }
    }
}
