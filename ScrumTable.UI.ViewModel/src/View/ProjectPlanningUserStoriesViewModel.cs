/*
 * Feeds the four ranking columns of project planning (Must, Should, Could and None) and renumbers
 * rankings when a story is moved. Each column getter rebuilds its list from the current project's
 * stories, plus its bugs when configured. It takes items from the project itself and from every
 * iteration, and keeps those inside the column's range, not closed and passing the scrum filter.
 * The result is merged into a cached collection, which is then sorted. SetStackRank writes the new
 * ranking, shifts the neighbouring items with element-changed events switched off, and then raises
 * one change notification per column. Handlers attached in the ScrumData setter raise the same
 * four notifications when the filter, a State or Ranking, or a collection changes.
 * ReleaseManagedResources detaches those handlers and disposes the cached view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Unity;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Extension;

namespace ScrumTable.UI.ViewModel.View
{
    /// <summary>
    /// Project planning view, user stories column in each mode.
    /// </summary>
    public class ProjectPlanningUserStoriesViewModel : ViewModelBase
    {
        /// <summary>
        /// Set through the ScrumData property, which also attaches the refresh handlers.
        /// </summary>
        private ScrumViewModelData _scrumData;
        /// <summary>
        /// Column caches stay null until their getter first runs with a current project. After that
        /// the same collection object is kept and only merged into, so a binding keeps its
        /// instance.
        /// </summary>
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _userStoriesMust;
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _userStoriesShould;
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _userStoriesCould;
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _userStoriesNone;

        /// <summary>
        /// Ranges used for to identify which userstories should appear in each range/rankinonglist.
        /// </summary>
        public Range RangeNull = new Range(true);
        /// <summary>
        /// Read from the configuration on every access, so the current configuration is used at
        /// each call.
        /// </summary>
        public Range RangeMust { get { return ScrumData.ConfigManager.Config.RankingMust; } }
        public Range RangeShould { get { return ScrumData.ConfigManager.Config.RankingShould; } }
        public Range RangeCould { get { return ScrumData.ConfigManager.Config.RankingCould; } }

        /// <summary>
        /// Data context used for filtering.
        /// </summary>
        [Dependency]
        public ScrumViewModelData ScrumData
        {
            get { return _scrumData; }
            set
            {
                _scrumData = value;
                // These subscriptions drive every column refresh. A null value throws here,
                // because the handlers are attached through the new value.
                ScrumData.DataContext.ElementChanged += OnContextElementChanged;
                ScrumData.DataContext.CollectionChanged += OnContextCollectionChanged;
                ScrumData.PropertyChanged += OnScrumDataPropertyChanged;
            }
        }

        /// <summary>
        /// List of userstories displayed.
        /// </summary>
        public ObservableCollection<IScrumItemViewModel<DomainBase>> UserStoriesMust
        {
            get
            {
                // Without a current project the getter returns null and leaves the cached list as
                // it is.
                var project = ScrumData.CurrentProject;
                if (project != null)
                {
                    return SetUserStoriesOnList(project, ScrumData.ConfigManager.Config.RankingMust, ref _userStoriesMust, ScrumData);
                }
                return null;
            }
        }

        /// <summary>
        /// List of userstories displayed.
        /// </summary>
        public ObservableCollection<IScrumItemViewModel<DomainBase>> UserStoriesShould
        {
            get
            {
                var project = ScrumData.CurrentProject;
                if (project != null)
                {
                    return SetUserStoriesOnList(project, ScrumData.ConfigManager.Config.RankingShould, ref _userStoriesShould, ScrumData);
                }
                return null;
            }
        }

        /// <summary>
        /// List of userstories displayed.
        /// </summary>
        public ObservableCollection<IScrumItemViewModel<DomainBase>> UserStoriesCould
        {
            get
            {
                var project = ScrumData.CurrentProject;
                if (project != null)
                {
                    return SetUserStoriesOnList(project, ScrumData.ConfigManager.Config.RankingCould, ref _userStoriesCould, ScrumData);
                }
                return null;
            }
        }

        /// <summary>
        /// List of userstories displayed.
        /// </summary>
        public ObservableCollection<IScrumItemViewModel<DomainBase>> UserStoriesNone
        {
            get
            {
                var project = ScrumData.CurrentProject;
                if (project != null)
                {
                    // The None column uses RangeNull instead of a range taken from the
                    // configuration.
                    return SetUserStoriesOnList(project, RangeNull, ref _userStoriesNone, ScrumData);
                }
                return null;
            }
        }

        /// <summary>
        /// Sets the userstories on a given list.
        /// </summary>
        private ObservableCollection<IScrumItemViewModel<DomainBase>> SetUserStoriesOnList(Project project, Range range,
                                                                                           ref ObservableCollection<IScrumItemViewModel<DomainBase>> listUserStories,
                                                                                           ScrumViewModelData scrumData)
        {
            // The queries are deferred and run only when the Union below enumerates them. Items
            // come from the project itself and from each of its iterations.
            IEnumerable<IScrumItemViewModel<DomainBase>> userStories =
                from x in project.Stories
                where range.IsInRange(x.Ranking) &&
                      !ElementManager.IsClosedState(x.State) &&
                      scrumData.ContainsFilter(x)
                select new UserStoryViewModel(x);
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesSprint =
                from x in project.Iterations.SelectMany(x => x.Stories,
                      (x, y) => new
                                    {
                                        x,
                                        y
                                    })
                where range.IsInRange(x.y.Ranking) &&
                      !ElementManager.IsClosedState(x.y.State) &&
                      scrumData.ContainsFilter(x.y)
                select new UserStoryViewModel(x.y);
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesBugs = null;
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesBugsSprint = null;
            ObservableCollection<IScrumItemViewModel<DomainBase>> newUserStories;

            // Bugs are counted as user stories and join the columns only when the configuration
            // says so.
            if (_scrumData.ConfigManager.Config.IsBugUserStory)
            {
                userStoriesBugs =
                    from x in project.Bugs
                    where range.IsInRange(x.Ranking) &&
                          !ElementManager.IsClosedState(x.State) &&
                          scrumData.ContainsFilter(x)
                    select new BugViewModel(x);
                userStoriesBugsSprint =
                    from x in project.Iterations.SelectMany(x => x.Bugs,
                                                            (x, y) => new
                                                            {
                                                                x,
                                                                y
                                                            })
                    where range.IsInRange(x.y.Ranking) &&
                          !ElementManager.IsClosedState(x.y.State) &&
                          scrumData.ContainsFilter(x.y)
                    select new BugViewModel(x.y);
                newUserStories =
                    new ObservableCollection<IScrumItemViewModel<DomainBase>>(userStories.Union(userStoriesSprint)
                    .Union(userStoriesBugs)
                    .Union(userStoriesBugsSprint));
            }
            else
            {
                newUserStories =
                    new ObservableCollection<IScrumItemViewModel<DomainBase>>(userStories.Union(userStoriesSprint));
            }
            // The first read stores the new collection. Later reads merge into the existing
            // instance rather than replacing it, so bound views keep the same object.
            if (listUserStories == null)
            {
                listUserStories = newUserStories;
            }else
            {
                ObservableCollectionExtensions.UnionToLeft(listUserStories, newUserStories);
            }
           
            // Sorted on every read, whether the list was just created or merged.
            listUserStories.SortDomainItems();
            return listUserStories;
        }

        /// <summary>
        /// Gets a new ranking value behind the highest one in a given range.
        /// </summary>
        public double GetNewStackStackInRange(Range range)
        {
            // Unlike the column lists, this count ignores closed state, the filter and the bug
            // setting, so every story and bug in the range counts. A missing current project
            // throws on the queries below.
            var project = ScrumData.CurrentProject;
            IEnumerable<IScrumItemViewModel<DomainBase>> userStories =
                from x in project.Stories
                where range.IsInRange(x.Ranking)
                select new UserStoryViewModel(x);
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesSprint =
                from x in project.Iterations.SelectMany(x => x.Stories,
                      (x, y) => new
                                    {
                                        x,
                                        y
                                    })
                where range.IsInRange(x.y.Ranking)
                select new UserStoryViewModel(x.y);
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesBugs =
                    from x in project.Bugs
                    where range.IsInRange(x.Ranking)
                    select new BugViewModel(x);
            IEnumerable<IScrumItemViewModel<DomainBase>> userStoriesBugsSprint =
                    from x in project.Iterations.SelectMany(x => x.Bugs,
                                                            (x, y) => new
                                                            {
                                                                x,
                                                                y
                                                            })
                    where range.IsInRange(x.y.Ranking)
                    select new BugViewModel(x.y);
            List<IScrumItemViewModel<DomainBase>> viewModelUserStories =
                new List<IScrumItemViewModel<DomainBase>>(
                    userStories.Union(userStoriesSprint)
                    .Union(userStoriesBugs)
                    .Union(userStoriesBugsSprint));
            double stackRankNew = 0;

            // The count check is needed because Max throws on an empty sequence. Items without a
            // ranking count as 0.
            if (viewModelUserStories.Count > 0)
            {
                stackRankNew = viewModelUserStories.Max(e => e.Ranking.GetValueOrDefault());
            }
            // Example: range Min 100 with a highest ranking of 130 gives 131. An empty range gives
            // 101, and so does one whose top ranking is below 100.
            return Math.Max(range.Min, stackRankNew) + 1.0;
        }

        /// <summary>
        /// Changes the stack rank of a user story.
        /// </summary>
        public void SetStackRank(IScrumItemViewModel<DomainBase> story, double stackRankNew, double minValue, double maxValue)
        {
            // Element-changed events are off while rankings are rewritten. Without this, every
            // assignment would make OnContextElementChanged refresh all four columns.
            using (ScrumData.DataContext.DisableElementChangedEvents())
            {
                double oldStackRank = story.Ranking.GetValueOrDefault();
                bool hadRanking = story.Ranking.HasValue;

                // When the rank is unchanged, the method leaves before the notifications below,
                // and leaving the using block turns events back on.
                if (story.Ranking == stackRankNew)
                    return;

                // The new ranking is set before all items are collected and ordered, so the moved
                // story sorts at its new place. The helpers skip it by comparing with
                // story.Original.
                story.Ranking = stackRankNew;
                IEnumerable<IScrumItem> viewModelUserStories = GetAllRankingItems();
                IOrderedEnumerable<IScrumItem> orderedUserStories = viewModelUserStories.OrderBy(c => c.Ranking.GetValueOrDefault());

                // A story that already had a ranking within [minValue, maxValue] is moved inside
                // the range. A story with no ranking, or one from another range, is inserted
                // instead.
                if (hadRanking && oldStackRank >= minValue && oldStackRank <= maxValue)
                {
                    MoveStackInRange(story, oldStackRank, stackRankNew, orderedUserStories);
                } else
                {
                    AddStoryToStackRange(story, stackRankNew, maxValue, orderedUserStories);
                }
            }
            // The columns are re-read once, now that the move is done.
            SendPropertyChanged("UserStoriesMust");
            SendPropertyChanged("UserStoriesShould");
            SendPropertyChanged("UserStoriesCould");
            SendPropertyChanged("UserStoriesNone");
        }

        /// <summary>
        /// Disposes Collections of all userstories.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Handlers are detached before disposal so later context or filter events no longer
            // reach this instance.
            ScrumData.DataContext.ElementChanged -= OnContextElementChanged;
            ScrumData.DataContext.CollectionChanged -= OnContextCollectionChanged;
            ScrumData.PropertyChanged -= OnScrumDataPropertyChanged;
            DisposeList(_userStoriesNone);
            DisposeList(_userStoriesCould);
            DisposeList(_userStoriesShould);
            DisposeList(_userStoriesMust);
            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Disposes a given list.
        /// </summary>
        private void DisposeList(IEnumerable<IScrumItemViewModel<DomainBase>> list)
        {
            // A null list means that column was never read with a current project.
            if (list != null)
                foreach (IScrumItemViewModel<DomainBase> viewModel in list)
                {
                    viewModel.Dispose();
                }
        }

        /// <summary>
        /// Gets all the user stories and bugs of the project and its iterations that have a ranking value.
        /// </summary>
        private IEnumerable<IScrumItem> GetAllRankingItems()
        {
            // Only items with a ranking take part in renumbering; closed state and the filter are
            // ignored. Union drops items that compare equal, so an item reached both ways appears
            // once.
            var project = ScrumData.CurrentProject;
            IEnumerable<IScrumItem> userStories =
 from x in project.Stories
 where x.Ranking.HasValue
 select (IScrumItem)x;
            IEnumerable<IScrumItem> userStoriesSprint =
 from x in project.Iterations.SelectMany(x => x.Stories,
       (x, y) => new { x, y })
 where x.y.Ranking.HasValue
 select (IScrumItem)x.y;
            IEnumerable<IScrumItem> userStoriesBugs =
from x in project.Bugs
where x.Ranking.HasValue
select (IScrumItem)x;
            IEnumerable<IScrumItem> userStoriesBugsSprint =
 from x in project.Iterations.SelectMany(x => x.Bugs,
       (x, y) => new { x, y })
 where x.y.Ranking.HasValue
 select (IScrumItem)x.y;
            // The first union is copied into a list, while the remaining unions stay deferred
            // until the caller enumerates them.
            return new List<IScrumItem>(userStories.Union(userStoriesSprint))
              .Union(userStoriesBugs)
              .Union(userStoriesBugsSprint);
        }

        /// <summary>
        /// Moves a story to a stack range when it isn't already in the given range.
        /// </summary>
        private void AddStoryToStackRange(IScrumItemViewModel<DomainBase> story, double stackRankNew, double maxValue,
                                          IEnumerable<IScrumItem> orderedUserStories)
        {
            // Items after new rank have to be shifted by one.
            IEnumerable<IScrumItem> shiftedUserStories = orderedUserStories.Where(c => c.Ranking >= stackRankNew &&
                                                                                                          c.Ranking < maxValue);
            // count walks upward from the new rank, assigning each next item the following number.
            double count = stackRankNew;

            // Example: insert at 3 with items ranked 3, 4 and 7. Item 3 becomes 4 and item 4
            // becomes 5. Then count reaches 6, which is below 7, so the loop stops.
            foreach (IScrumItem viewModel in shiftedUserStories)
            {
                if (viewModel.Equals(story.Original))
                    continue;

                count++;
                if (count < viewModel.Ranking.GetValueOrDefault() && viewModel.Ranking != null)
                {
                    // Rest of user stories are already in order and own rank to avoid conflicts.
                    break;
                }
                // Shifted rankings are capped at maxValue so they do not pass the range's upper
                // bound.
                viewModel.Ranking = Math.Min(maxValue, count);
            }
        }

        /// <summary>
        /// Moves a story within the range of a stack.
        /// </summary>
        private void MoveStackInRange(IScrumItemViewModel<DomainBase> story, double oldStackRank, double stackRankNew, IEnumerable<IScrumItem> orderedUserStories)
        {
            // Only items between the old and the new rank are renumbered. Items outside that span
            // keep their rankings.
            double minRank = Math.Min(oldStackRank, stackRankNew);
            double maxRank = Math.Max(oldStackRank, stackRankNew);
            // Userstories that have to moved shifted from the old position to #minRank.
            IEnumerable<IScrumItem> moveUserStories = orderedUserStories.Where(c => c.Ranking >= minRank &&
                                                                                                         c.Ranking <= maxRank);

            double count = minRank;
            // Moving down from the lower end: the first renumbered item takes the old rank itself.
            // Example: 2 to 5 turns items 3, 4 and 5 into 2, 3 and 4. Moving up from 5 to 2 turns
            // items 2, 3 and 4 into 3, 4 and 5.
            if (oldStackRank == count) 
            {
                count = count - 1;
            }
            // OrderBy buffers and sorts all items when this loop starts, so the new values
            // assigned here do not change the order of the iteration.
            foreach (IScrumItem viewModel in moveUserStories)
            {
                if (viewModel.Equals(story.Original))
                    continue;

                count++;
                viewModel.Ranking = count;
            }
        }

        /// <summary>
        /// Sends the corresponding UserStories when their range changes.
        /// </summary>
        private void OnScrumDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the filter changes column membership here, because ContainsFilter decides which
            // items appear.
            if (e.PropertyName == "Filter")
            {
                SendPropertyChanged("UserStoriesMust");
                SendPropertyChanged("UserStoriesShould");
                SendPropertyChanged("UserStoriesCould");
                SendPropertyChanged("UserStoriesNone");
            }
        }

        /// <summary>
        /// Sends the corresponding userstories when their data changes.
        /// </summary>
        private void OnContextElementChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other event args types are ignored.
            var eProperty = e as DomainChangedEventArgs;
            if (eProperty != null)
            {
                // Only State and Ranking affect membership: closed items are dropped, and the
                // ranking picks the column. Other property changes do not refresh anything.
                if (((DomainChangedEventArgs)e).ContainsPropertyNames("State", "Ranking"))
                {
                    SendPropertyChanged("UserStoriesMust");
                    SendPropertyChanged("UserStoriesShould");
                    SendPropertyChanged("UserStoriesCould");
                    SendPropertyChanged("UserStoriesNone");
                }
            }
        }

        /// <summary>
        /// Sends the corresponding userstories something changes in its collection.
        /// </summary>
        private void OnContextCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            // Any added or removed element re-reads all four columns, without checking what
            // changed.
            SendPropertyChanged("UserStoriesMust");
            SendPropertyChanged("UserStoriesShould");
            SendPropertyChanged("UserStoriesCould");
            SendPropertyChanged("UserStoriesNone");
        }
    }
}
