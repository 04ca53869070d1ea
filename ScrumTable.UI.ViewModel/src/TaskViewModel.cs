/*
 * Wraps a task for binding, forwarding estimate, remaining work, completed work and priority to
 * the task, raising change notifications and saving after each edit. A lock flag records whether
 * the estimate equals remaining plus completed work, and an edit that breaks that sum clears it.
 * The slider property moves work from remaining to completed in one batched step.
 */
using System;
using ScrumTable.BL.DM.DataManagement;

namespace ScrumTable.UI.ViewModel
{
    public class TaskViewModel : ViewModelItemBase<Task>
    {
        public UserStoryViewModel ParentAsStoryViewModel
        {
            get { return new UserStoryViewModel((UserStory)Original.Parent); }
        }

        public double? Estimate
        {
            get { return Original.Estimate; }
            set
            {
                Original.Estimate = value;
                SendPropertyChanged("Estimate");
                SendPropertyChanged("WorkTimeForSlider");
                Save();

                // Default action if estimate is filled
                if (Original.RemainingWork == null || (RemainingWork.Equals(0d) && CompletedWork.Equals(0d)))
                {
                    RemainingWork = value;
                }
                SendIsEstimatedTimeLockedChanged();
            }
        }

        public override double? Sorting { get { return Priority; } }
        public double? RemainingWork
        {
            get
            {
                return (IsDisposed) ? (double?)null : Original.RemainingWork;
            }
            set
            {
                Original.RemainingWork = value;
                SendPropertyChanged("RemainingWork");
                SendPropertyChanged("WorkTimeForSlider");
                SendIsEstimatedTimeLockedChanged();
                Save();
            }
        }
        public double? CompletedWork
        {
            get
            {
                return (IsDisposed) ? (double?)null : Original.CompletedWork;
            }
            set
            {
                Original.CompletedWork = value;
                SendPropertyChanged("CompletedWork");
                SendPropertyChanged("WorkTimeForSlider");
                SendIsEstimatedTimeLockedChanged();
                Save();
            }
        }
        public int Priority
        {
            get
            {
                return (IsDisposed) ? 0 : Original.Priority;
            }
            set
            {
                Original.Priority = value;
                SendPropertyChanged("Priority");

                Save();
            }
        }

        private bool _timeUpdateBatch;
        private bool _timeLocked;

        public bool IsEstimatedTimeLocked
        {
            get { return _timeLocked; }
            set
            {
                _timeLocked = value;
                // Locking with a known estimate that is not below completed work rewrites
                // remaining work. E.g. estimate 8 and completed 3 set remaining to 5, and the
                // resulting sum keeps the lock on.
                if (_timeLocked && Estimate >= CompletedWork &&
                    Estimate != null && CompletedWork != null)
                {
                    RemainingWork = (Estimate - CompletedWork);
                }
                SendPropertyChanged("IsEstimatedTimeLocked");
            }
        }


        public double WorkTimeForSlider
        {
            get { return CompletedWork ?? 0; }
            set
            {
                // The batch flag stops the two setters from re-checking the lock between them.
                // With estimate 8, completed 3 and slider 6, remaining 2 plus the old completed 3
                // would briefly miss 8 and drop the lock.
                _timeUpdateBatch = true;
                RemainingWork = Estimate - value;
                CompletedWork = value;
                _timeUpdateBatch = false;
                SendPropertyChanged("IsEstimatedTimeLocked");
            }
        }

        private void SendIsEstimatedTimeLockedChanged()
        {
            // This only keeps or clears the lock; it is turned on again only through
            // IsEstimatedTimeLocked.
            if (!_timeUpdateBatch && _timeLocked)
            {
                _timeLocked = (Estimate == (RemainingWork + CompletedWork));
                SendPropertyChanged("IsEstimatedTimeLocked");
            }
        }

        public TaskViewModel(Task task)
            : base(task)
        {
            // Lifted nullable equality treats two nulls as equal, so a task with no estimate and
            // no work starts locked.
            _timeLocked = (Estimate == (RemainingWork + CompletedWork));
        }

        public static readonly Func<object, ScrumState, CanDropResult> CanChangeState = CanChangeStateResult<TaskViewModel>;

        public override bool Equals(object obj)
        {
            if (!(obj is TaskViewModel))
                return false;

            return Equals(obj as TaskViewModel);
        }

        public bool Equals(TaskViewModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality follows the wrapped task, so the fresh wrappers built on every refresh
            // compare equal to earlier ones, and GetHashCode matches this.
            return other.Original == Original;
        }

        public override int GetHashCode()
        {
            if (Original != null)
                return Original.GetHashCode();
            return 0;
        }
    }
}
