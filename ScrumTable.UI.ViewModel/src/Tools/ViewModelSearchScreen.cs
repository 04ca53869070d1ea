/*
 * Backs a search screen that finds stories, tasks and bugs of the current project whose fields
 * contain the filter text. Typing into FilterText stops and restarts a half-second timer; when it
 * ticks, the timer stops and a FoundItems change is raised, so the view re-reads FoundItems and
 * its getter runs the search. Changing any Search or Check flag skips the wait and refreshes at
 * once, but only while a filter is set. The Search flags pick which item kinds are included, and
 * the Check flags pick which fields Filter compares.
 */
namespace ScrumTable.UI.ViewModel.Tools
{
    using ScrumTable.BL.DM.DataManagement;
    using ScrumTable.UI.ViewModel.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Threading;
    using Unity;
    using Extension;

    public class ViewModelSearchScreen : ViewModelBase
    {
        #region private members
        /// <summary>
        /// Acts as a debounce: every FilterText change restarts this countdown, so a search runs
        /// only after typing pauses for half a second.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.5) };
        private string _filter;
        /// <summary>
        /// The same collection instance is always returned, with its contents updated through
        /// UnionToLeft, so a bound view keeps one collection.
        /// </summary>
        private readonly ObservableCollection<IScrumItemViewModel<DomainBase>> _foundItems = new ObservableCollection<IScrumItemViewModel<DomainBase>>();
        private bool _checkDescription;
        private bool _checkId;
        private bool _checkAssigned;
        private bool _checkTitle;
        private bool _searchTask;
        private bool _searchStory;
        private bool _searchBug;
        #endregion

        #region properties
        public ObservableCollection<IScrumItemViewModel<DomainBase>> FoundItems
        {
            // The search runs on every read, and reads are triggered by the FoundItems change
            // notifications raised by the timer tick and FilterSettingChanged.
            get
            {
                //no filter
                if (string.IsNullOrEmpty(FilterText))
                {
                    // With no filter the results are emptied and ScrumData is never touched.
                    _foundItems.Clear();
                    return _foundItems;                    
                }

                //stories
                var allstories = (from i in ScrumData.CurrentProject.Iterations
                                  from s in i.Stories
                                  select new { iteration = i, story = s })
                                  .Where(c => Filter(c.story))
                                  .Select(c => new UserStoryViewModel(c.story))
                                  .Union((from s in ScrumData.CurrentProject.Stories
                                          where Filter(s)
                                          select new UserStoryViewModel(s)
                    ));

                //all stories, unfiltered
                var everystory = (from i in ScrumData.CurrentProject.Iterations
                                  from s in i.Stories
                                  select new UserStoryViewModel(s))
                                  .Union(from s in ScrumData.CurrentProject.Stories
                                         select new UserStoryViewModel(s));

                //tasks
                var alltask = (from s in everystory
                              from t in s.Tasks
                              select new { story = s, task = t })
                              .Where(c=> Filter(c.task))
                              .Select(c => new TaskViewModel(c.task));

                //bugs
                var allbug = (from i in ScrumData.CurrentProject.Iterations
                               from b in i.Bugs
                               select new { iteration = i, bug = b })
                              .Where(c => Filter(c.bug))
                              .Select(c => new BugViewModel(c.bug))
                              .Union((from s in ScrumData.CurrentProject.Bugs
                                      where Filter(s)
                                      select new BugViewModel(s)))
                              .Union((from s in everystory
                                     from s1 in s.Bugs
                                     select new { story = s, bug = s1 })
                                   .Where(c => Filter(c.bug))
                                   .Select(c => new BugViewModel(c.bug)));


                // Starts empty, and each enabled kind is unioned in; with all three Search flags
                // off the result stays empty. The queries above are lazy, so only enabled kinds
                // are evaluated, by ToList below.
                IEnumerable<IScrumItemViewModel<DomainBase>> all = new List<IScrumItemViewModel<DomainBase>>();
                if (SearchStory)
                    all = all.Union(allstories.Cast<IScrumItemViewModel<DomainBase>>());

                if (SearchTask)
                    all = all.Union(alltask.Cast<IScrumItemViewModel<DomainBase>>());

                if (SearchBug)
                    all = all.Union(allbug.Cast<IScrumItemViewModel<DomainBase>>());

                _foundItems.UnionToLeft(all.ToList());

                return _foundItems;
            }
        }

        public string FilterText
        {
            get { return _filter; }
            set
            {
                // An unchanged value returns here, so setting the same text does not restart the
                // timer.
                if (value == _filter)
                    return;

                // Stopping before starting restarts the countdown: keys at 0.0s and 0.3s give a
                // single tick at about 0.8s.
                SearchIsRunning = false;
                _filter = value;
                SearchIsRunning = true;
            }
        }

        public bool SearchIsRunning
        {
            // Reports true only while a debounce is pending; the tick sets it back to false.
            get { return _timer.IsEnabled; }
            private set
            {
                if (value)
                    _timer.Start();
                else
                    _timer.Stop();

                // Raised on both start and stop, so a busy indicator can follow the pending state.
                SendPropertyChanged("SearchIsRunning");
            }
        }

        public bool SearchStory
        {
            get
            {
                return _searchStory;
            }
            set
            {
                _searchStory = value;
                // Each Search and Check setter stores its flag and then refreshes through
                // FilterSettingChanged.
                FilterSettingChanged();
            }
        }

        public bool SearchTask
        {
            get
            {
                return _searchTask;
            }
            set
            {
                _searchTask = value;
                FilterSettingChanged();
            }
        }

        public bool SearchBug
        {
            get
            {
                return _searchBug;
            }
            set
            {
                _searchBug = value;
                FilterSettingChanged();
            }
        }

        public bool CheckTitle
        {
            get { return _checkTitle; }
            set
            {
                _checkTitle = value;
                FilterSettingChanged();
            }
        }

        public bool CheckDescription
        {
            get { return _checkDescription; }
            set
            {
                _checkDescription = value;
                FilterSettingChanged();
            }
        }

        public bool CheckId
        {
            get { return _checkId; }
            set
            {
                _checkId = value;
                FilterSettingChanged();
            }
        }

        public bool CheckAssigned
        {
            get { return _checkAssigned; }
            set
            {
                _checkAssigned = value;
                FilterSettingChanged();
            }
        }

        /// <summary>
        /// Filled by Unity property injection; FoundItems reads it only when a filter is set.
        /// </summary>
        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }
        #endregion

        /// <summary>
        /// These setters call FilterSettingChanged, but FilterText is still null here, so no
        /// refresh is raised during construction.
        /// </summary>
        public ViewModelSearchScreen()
        {
            CheckTitle = true;
            CheckAssigned = true;
            CheckDescription = true;
            CheckId = true;
            SearchStory = true;
            SearchTask = true;
            SearchBug = true;

            // One shot per pause: the tick stops the timer and then asks the view to re-read
            // FoundItems.
            _timer.Tick += (sender, args) => { SearchIsRunning = false; SendPropertyChanged("FoundItems"); };
        }

        /// <summary>
        /// Drops any pending debounce and refreshes right away, so a flag change is not delayed by
        /// an earlier keystroke.
        /// </summary>
        public void FilterSettingChanged()
        {
            if (!string.IsNullOrEmpty(FilterText))
            {
                SearchIsRunning = false;
                SendPropertyChanged("FoundItems");
            }
        }

        /// <summary>
        /// Matches if any enabled field matches. Name, description and assigned member name use
        /// upper-cased substring matching, so the filter "fix" becomes "FIX" and matches the name
        /// "Bugfix login". BackEndId must equal the upper-cased filter exactly and is not
        /// upper-cased itself: "12" matches "12", but an ID with lowercase letters never matches.
        /// </summary>
        private bool Filter(IScrumItem item)
        {
            var s = FilterText.ToUpper();
            return (CheckTitle && item.Name.ToUpper().Contains(s)) || (CheckDescription && item.Description.ToUpper().Contains(s))
                       || (CheckId && item.BackEndId == s) 
                       || (CheckAssigned && item.AssignedMember != null && item.AssignedMember.Name.ToUpper().Contains(s));
        }
    }
}
