using System;
using System.Collections.Generic;
using ScrumTable.BL.DM.DataManagement;

namespace ScrumTable.UI.ViewModel
{
    public class UserStoryViewModel : ViewModelItemBase<UserStory>
    {
        public static readonly Func<object, ScrumState, CanDropResult> CanChangeState = CanChangeStateResult<UserStoryViewModel>;

        public UserStoryViewModel(UserStory userStory)
            : base(userStory)
        {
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
                    int result = Nullable.Compare(left.Ranking, right.Ranking);
                    if (!left.Ranking.HasValue || !right.Ranking.HasValue)
                    {
                        result = -result;
                    }
                    else if (isDescending)
                    {
                        result = -result;
                    }
                    return (result != 0) ? result : string.CompareOrdinal(left.BackEndId, right.BackEndId);
                });
        }

        public override bool Equals(object obj)
        {
            UserStoryViewModel other = obj as UserStoryViewModel;
            return other != null && other.Original == Original;
        }

        public override int GetHashCode()
        {
            return Original.GetHashCode();
        }
    }

    public class BugViewModel : ViewModelItemBase<Bug>
    {
        public static readonly Func<object, ScrumState, CanDropResult> CanChangeState = CanChangeStateResult<BugViewModel>;

        public BugViewModel(Bug bug)
            : base(bug)
        {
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
