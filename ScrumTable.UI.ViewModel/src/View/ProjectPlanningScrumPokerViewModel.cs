/*
 * View model for a scrum poker planning screen. It splits the project's open, filter-matching user
 * stories into a list with story points and a list without them; the list with points also holds
 * bugs when the configuration treats bugs as stories. It also tracks which item is selected across
 * both lists and sums the task work of the current iteration. Setting ScrumData wires up
 * data-context and filter events and the ranking-sorted collection views; this has to happen
 * before the list getters are used. Each getter re-runs its query on every read and merges the
 * result into a persistent collection, so event handlers only raise notifications to make bindings
 * read again. ReleaseManagedResources undoes the wiring.
 */
namespace ScrumTable.UI.ViewModel.View
{
    #region Using Directives

    using ScrumTable.UI.ViewModel.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using ScrumTable.BL.DM.DataManagement;
    using Unity;
    using ScrumTable.UI.ViewModel.Extension;
    using System.Windows.Data;

    #endregion

    public class ProjectPlanningScrumPokerViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Starts as true.
        /// </summary>
        private bool _isCardShow = true;
        
        /// <summary>
        /// Slot 0 holds the default view of RatedStories and slot 1 that of UnratedStories. A null
        /// slot 0 also tells ReleaseManagedResources that the ScrumData setter never got past its
        /// early return.
        /// </summary>
        ICollectionView[] _collectionViews = new ICollectionView[2];
        private ObservableCollection<VelocityIterationData> _velocity;
        private Iteration _selectedIteration;
        /// <summary>
        /// SelectedUserStoryIteration and SelectedUserStoryProject mirror SelectedUserStory; each
        /// setter nulls the other field, so after either one runs at most one of them is set.
        /// </summary>
        private IScrumItemViewModel<DomainBase> _selectedUserStoryIteration;
        private IScrumItemViewModel<DomainBase> _selectedUserStoryProject;
        private IScrumItemViewModel<DomainBase> _selectedUserStory;
        /// <summary>
        /// Created on the first read of RatedStories and then only updated in place by
        /// SetUserStoriesOnList, so the collection view built on it stays valid.
        /// </summary>
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _ratedStories;
        /// <summary>
        /// Same lifecycle as _ratedStories, filled by UnratedStories.
        /// </summary>
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _unratedStories;
        private ScrumViewModelData _scrumData;
        
        #endregion

        #region Constructor

        public ProjectPlanningScrumPokerViewModel()
        {
        }

        #endregion

        #region Properties

        public double[] Priorities
        {
            // A new array on every read, holding the values 1 to 4.
            get { return new double[] { 1, 2, 3, 4 }; }
        }

        /// <summary>
        /// Unity's Dependency attribute makes the container assign this property when it builds the
        /// object, which runs the setter below.
        /// </summary>
        [Dependency]
        public ScrumViewModelData ScrumData
        {
            get { return _scrumData; }
            set
            {
                _scrumData = value;
                // Without a current project or iteration (the story lists are built from the
                // iteration) no handlers, views or totals are set up, and ReleaseManagedResources
                // has nothing to release.
                if (value.CurrentProject == null || value.CurrentIteration == null) return;
                AllCards = ScrumPokerCard.CreateCardsForDomain();

                ScrumData.DataContext.ElementChanged += OnDataContextElementChanged;
                ScrumData.DataContext.CollectionChanged += OnDataContextCollectionChanged;
                ScrumData.PropertyChanged += OnScrumDataPropertyChanged;
                // Reading RatedStories and UnratedStories here builds _ratedStories and
                // _unratedStories, so the default views wrap the same instances the getters later
                // update.
                _collectionViews[0] = CollectionViewSource.GetDefaultView(RatedStories);
                _collectionViews[1] = CollectionViewSource.GetDefaultView(UnratedStories);
                // The stack-rank direction is read once from the configuration. Both views sort by
                // Ranking in the same direction.
                _collectionViews[0].SortDescriptions.Add(new SortDescription("Ranking", ScrumData.ConfigManager.Config.IsStackRankDescending ? ListSortDirection.Descending : ListSortDirection.Ascending));
                _collectionViews[1].SortDescriptions.Add(new SortDescription("Ranking", ScrumData.ConfigManager.Config.IsStackRankDescending ? ListSortDirection.Descending : ListSortDirection.Ascending));
                // Computes the totals once at start; later changes recompute them from the
                // data-context handlers.
                UpdateTotalWork();
            }
        }

        public ObservableCollection<VelocityIterationData> Velocity
        {
            get
            {
                // The velocity data is recomputed on every read. Once the collection exists,
                // existing entries are updated in place by name, entries of iterations that are
                // gone are removed and iterations added later are appended.
                var velocity = VelocityIterationData.CreateVelocityDataForProject(ElementManager, ScrumData, SelectedIteration);
                if (_velocity == null)
                {
                    _velocity = new ObservableCollection<VelocityIterationData>(velocity);
                }
                else
                {
                    foreach (var iterationData in _velocity) iterationData.SetValues(velocity.FirstOrDefault(x => x.Name == iterationData.Name));
                    // Before the merge, each fresh entry is swapped for an existing entry with the
                    // same name when there is one. The items UnionToLeft keeps are therefore the
                    // instances already shown and updated by SetValues.
                    _velocity.UnionToLeft(velocity.Select(x => _velocity.FirstOrDefault(y => y.Name == x.Name) ?? x));
                }
                return _velocity;
            }
        }

        public bool IsCardShow
        {
            get { return _isCardShow; }
            set
            {
                _isCardShow = value;
                SendPropertyChanged("IsCardShow");
            }
        }

        public ObservableCollection<dynamic> Iterations
        {
            get
            {
                // Rebuilt on every read. The collection is dynamic so that a placeholder object
                // can sit in it alongside Iteration objects.
                var iterations = new ObservableCollection<dynamic>(ScrumData.CurrentProject.Iterations);
                dynamic noneIteration = new System.Dynamic.ExpandoObject();
                noneIteration.Name = "";
                // The placeholder is an ExpandoObject with a Name member, inserted ahead of all
                // project iterations.
                iterations.Insert(0, noneIteration);
                return iterations;
            }
        }

        public Iteration SelectedIteration
        {
            get { return _selectedIteration; }
            set
            {
                _selectedIteration = value;
                // Each Velocity read recomputes the velocity data. The previously marked entry is
                // cleared first, so at most one entry is flagged as selected.
                var unselectedIter = Velocity.FirstOrDefault(x => x.IsSelected);
                if (unselectedIter != null) unselectedIter.IsSelected = false;
                var selectedIteration = Velocity.FirstOrDefault(x => x.Iteration == value);
                if (selectedIteration != null) selectedIteration.IsSelected = true;
                SendPropertyChanged("SelectedIteration");
                // Only RatedStories filters by SelectedIteration, so UnratedStories is not
                // re-notified.
                SendPropertyChanged("RatedStories");
            }
        }

        public ObservableCollection<IScrumItemViewModel<DomainBase>> RatedStories
        {
            get
            {
                if (ScrumData.CurrentIteration != null)
                {
                    // Project-level stories only appear when no iteration is selected; with a
                    // selection the where clause is false for all of them.
                    var userStories = from x in ScrumData.CurrentProject.Stories
                                      where SelectedIteration == null
                                            ? x.StoryPoints.HasValue && !ElementManager.IsClosedState(x.State) && ScrumData.ContainsFilter(x)
                                            : false
                                      select new UserStoryViewModel(x) as IScrumItemViewModel<DomainBase>;

                    // Example: with iteration A selected, an open story with points in A is kept,
                    // while one in iteration B is dropped. With no selection, open stories with
                    // points from every iteration are kept.
                    var iterationStories = from x in ScrumData.CurrentProject.Iterations.SelectMany(x => x.Stories, (x, y) => new { x, y })
                                           where x.y.StoryPoints.HasValue
                                                && (SelectedIteration == null
                                                    ? !ElementManager.IsClosedState(x.y.State) && ScrumData.ContainsFilter(x.y)
                                                    : x.x == SelectedIteration ? !ElementManager.IsClosedState(x.y.State) && ScrumData.ContainsFilter(x.y) : false)
                                           select new UserStoryViewModel(x.y) as IScrumItemViewModel<DomainBase>;

                    userStories = userStories.Union(iterationStories);

                    // Bugs are added without any story-point check. Project-level bugs count only
                    // when no iteration is selected; iteration bugs come from the selected
                    // iteration or from all iterations.
                    if (_scrumData.ConfigManager.Config.IsBugUserStory)
                    {
                        var bugs = from x in ScrumData.CurrentProject.Bugs
                                   where SelectedIteration == null
                                         && !ElementManager.IsClosedState(x.State) && ScrumData.ContainsFilter(x)
                                   select new BugViewModel(x) as IScrumItemViewModel<DomainBase>;

                        var iterationBugs = from x in ScrumData.CurrentProject.Iterations.SelectMany(x => x.Bugs, (x, y) => new { x, y })
                                            where (SelectedIteration == null
                                                   || x.x == SelectedIteration)
                                                  && !ElementManager.IsClosedState(x.y.State) && ScrumData.ContainsFilter(x.y)
                                            select new BugViewModel(x.y) as IScrumItemViewModel<DomainBase>;

                        userStories = userStories.Union(bugs.Union(iterationBugs));
                    }

                    return SetUserStoriesOnList(userStories, ref _ratedStories);
                }

                // Without a current iteration the getter returns null and leaves _ratedStories
                // untouched.
                return null;
            }
        }

        public ObservableCollection<IScrumItemViewModel<DomainBase>> UnratedStories
        {
            get
            {
                if (ScrumData.CurrentIteration != null)
                {
                    // Unlike RatedStories, this ignores SelectedIteration and never includes bugs.
                    // It takes every open, filter-matching story without points from the project
                    // and from all iterations.
                    var userStories = from x in ScrumData.CurrentProject.Stories
                                      where !x.StoryPoints.HasValue && !ElementManager.IsClosedState(x.State) && ScrumData.ContainsFilter(x)
                                      select new UserStoryViewModel(x) as IScrumItemViewModel<DomainBase>;

                    var iterationStories = from x in ScrumData.CurrentProject.Iterations.SelectMany(x => x.Stories, (x, y) => new { x, y })
                                           where !x.y.StoryPoints.HasValue && !ElementManager.IsClosedState(x.y.State) && ScrumData.ContainsFilter(x.y)
                                           select new UserStoryViewModel(x.y) as IScrumItemViewModel<DomainBase>;

                    userStories = userStories.Union(iterationStories);

                    return SetUserStoriesOnList(userStories, ref _unratedStories);
                }

                return null;
            }
        }

        public IScrumItemViewModel<DomainBase> SelectedUserStory
        {
            get { return _selectedUserStory; }
            set
            {
                // The previous item loses its placed flag before anything else, including when the
                // same item is reassigned.
                if (_selectedUserStory != null) _selectedUserStory.IsPlacedOnScrumPoker = false;
                // Clearing the selection re-selects the same item if either list still holds an
                // equal one. The lookup sets _selectedUserStory, then the routed setter calls back
                // here with a non-null value, which flags it and raises notifications. Only when
                // neither list holds it does the selection really become null.
                if (value == null && _selectedUserStory != null)
                {
                    IScrumItemViewModel<DomainBase> item;
                    if ((item = GetItemInContainer(UnratedStories, _selectedUserStory)) != null)
                    {
                        // An item found in UnratedStories is routed through
                        // SelectedUserStoryIteration and one found in RatedStories through
                        // SelectedUserStoryProject. This keeps the per-list selections in step.
                        SelectedUserStoryIteration = item;
                        return;
                    }
                    else if ((item = GetItemInContainer(RatedStories, _selectedUserStory)) != null)
                    {
                        SelectedUserStoryProject = item;
                        return;
                    }
                }
                _selectedUserStory = value;
                if (_selectedUserStory != null) _selectedUserStory.IsPlacedOnScrumPoker = true;
                SendPropertyChanged("SelectedUserStory");
                SendPropertyChanged("Tasks");
            }
        }

        public IScrumItemViewModel<DomainBase> SelectedUserStoryIteration
        {
            get { return _selectedUserStoryIteration; }
            set
            {
                _selectedUserStoryIteration = value;
                // Writes the other field directly rather than through its setter, which would call
                // SelectedUserStory again and nest the notifications.
                _selectedUserStoryProject = null;
                SelectedUserStory = value;
                SendPropertyChanged("SelectedUserStoryIteration");
                SendPropertyChanged("SelectedUserStoryProject");
            }
        }

        public IScrumItemViewModel<DomainBase> SelectedUserStoryProject
        {
            get { return _selectedUserStoryProject; }
            set
            {
                _selectedUserStoryProject = value;
                // Same as the iteration setter but the other way round: the iteration-side field
                // is cleared directly.
                _selectedUserStoryIteration = null;
                SelectedUserStory = value;
                SendPropertyChanged("SelectedUserStoryProject");
                SendPropertyChanged("SelectedUserStoryIteration");
            }
        }

        public ObservableCollection<ScrumPokerCard> AllCards { get; set; }

        /// <summary>
        /// The three totals are plain properties. Their change notifications come only from
        /// UpdateTotalWork.
        /// </summary>
        public double TotalWorkEstimate { get; set; }
        public double TotalWorkCompleted { get; set; }
        public double TotalWorkRemaining { get; set; }

        #endregion

        /// <summary>
        /// IndexOf matches by equality and the list's own instance is returned, which may be a
        /// different object from the one passed in. As a side effect it stores that instance in
        /// _selectedUserStory and flags it without raising notifications, leaving those to the
        /// caller.
        /// </summary>
        public IScrumItemViewModel<DomainBase> GetItemInContainer(ObservableCollection<IScrumItemViewModel<DomainBase>> itemContainer, IScrumItemViewModel<DomainBase> item)
        {
            var index = itemContainer.IndexOf(item);
            if (index != -1)
            {
                _selectedUserStory = itemContainer.ElementAt(index);
                _selectedUserStory.IsPlacedOnScrumPoker = true;
                return _selectedUserStory;
            }
            return null;
        }

        protected override void ReleaseManagedResources()
        {
            // When the ScrumData setter stopped early, no handlers or views exist, so only the
            // base cleanup runs.
            if (_collectionViews[0] == null)
            {
                base.ReleaseManagedResources();
                return;
            }
            // Detaching these handlers keeps the data context and ScrumData from holding on to
            // this view model after release.
            ScrumData.DataContext.ElementChanged -= OnDataContextElementChanged;
            ScrumData.DataContext.CollectionChanged -= OnDataContextCollectionChanged;            
            ScrumData.PropertyChanged -= OnScrumDataPropertyChanged;
            // Both lists were built with the collection views.
            foreach (var item in _unratedStories) item.Dispose();
            foreach (var item in _ratedStories) item.Dispose();
            foreach (var collectionView in _collectionViews) collectionView.SortDescriptions.Clear();
            for (int i = 0; i < _collectionViews.Length; i++)
            {
                _collectionViews[i].SortDescriptions.Clear();
                // Nulling the views makes a second call take the early path at the top.
                _collectionViews[i] = null;
            }
            base.ReleaseManagedResources();
        }

        private ObservableCollection<IScrumItemViewModel<DomainBase>> SetUserStoriesOnList(IEnumerable<IScrumItemViewModel<DomainBase>> items, ref ObservableCollection<IScrumItemViewModel<DomainBase>> listUserStories)
        {
            //Acces via the property can lead in circular references
            var obsRatedUserstories = new ObservableCollection<IScrumItemViewModel<DomainBase>>(items);
            if (listUserStories == null)
            {
                // The first call for a list stores the new collection through the ref argument.
                // Later calls merge into that same instance, so bindings and collection views
                // built on it keep working.
                listUserStories = obsRatedUserstories;
            }
            else
            {
                listUserStories.UnionToLeft(obsRatedUserstories);
            }
            return listUserStories;
        }

        private ObservableCollection<IScrumItemViewModel<DomainBase>> GetStoryBugItems(DomainCollection<UserStory> story, DomainCollection<Bug> bug)
        {

            // Keeps only open items that match the filter from the given collections, with no
            // story-point condition.
            var userStories = from x in story
                              where !ElementManager.IsClosedState(x.State) && _scrumData.ContainsFilter(x)
                              select new UserStoryViewModel(x) as IScrumItemViewModel<DomainBase>;
            var obsUserstories = new ObservableCollection<IScrumItemViewModel<DomainBase>>(userStories);

            if (_scrumData.ConfigManager.Config.IsBugUserStory)
            {
                var bugs = from x in bug
                           where !ElementManager.IsClosedState(x.State) && _scrumData.ContainsFilter(x)
                           select new BugViewModel(x) as IScrumItemViewModel<DomainBase>;

                // Bugs are appended through Union only when the configuration treats bugs as
                // stories.
                obsUserstories = new ObservableCollection<IScrumItemViewModel<DomainBase>>(obsUserstories.Union(bugs));
            }

            return obsUserstories;
        }

        private void UpdateTotalWork()
        {
            TotalWorkEstimate = 0;
            TotalWorkCompleted = 0;
            TotalWorkRemaining = 0;
            // Only tasks of stories in the current iteration are summed. Tasks of bugs and of
            // other iterations are not counted.
            foreach (var task in from story in ScrumData.CurrentIteration.Stories
                                 from task in story.Tasks
                                 select task)
            {
                // A missing value counts as 0. Example: estimates 3, null and 5 give a
                // TotalWorkEstimate of 8.
                TotalWorkEstimate += task.Estimate.GetValueOrDefault(0);
                TotalWorkCompleted += task.CompletedWork.GetValueOrDefault(0);
                TotalWorkRemaining += task.RemainingWork.GetValueOrDefault(0);
            }
            SendPropertyChanged("TotalWorkEstimate");
            SendPropertyChanged("TotalWorkCompleted");
            SendPropertyChanged("TotalWorkRemaining");
        }

        private void OnScrumDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both list queries use ContainsFilter, so a filter change makes bindings read them
            // again and rebuild them.
            if (e.PropertyName == "Filter")
            {
                SendPropertyChanged("UnratedStories");
                SendPropertyChanged("RatedStories");
            }
        }

        private void OnDataContextCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            // Any add or remove in the data context can change list membership, velocity and task
            // totals, so all of them are refreshed.
            SendPropertyChanged("UnratedStories");
            SendPropertyChanged("RatedStories");
            SendPropertyChanged("Velocity");
            UpdateTotalWork();
        }

        private void OnDataContextElementChanged(object sender, PropertyChangedEventArgs e)
        {
            // Totals are recomputed for every element change, whatever the changed type or
            // property.
            UpdateTotalWork();
            var args = e as DomainChangedEventArgs;
            if (args != null)
            {
                if (args.ContainsType<UserStory>(false) || args.ContainsType<Bug>(false))
                {
                    if (args.ContainsPropertyName("Ranking"))
                    {
                        // Reading each property re-runs its query and merges the result before the
                        // in-place sort by ranking.
                        UnratedStories.SortDomainItems();
                        RatedStories.SortDomainItems();
                    }
                }
                if (args.ContainsType<UserStory>(false) || args.ContainsType<Bug>(false))
                {
                    // Changes to StoryPoints or State can move an item between the rated and
                    // unrated lists, or drop it as closed. Velocity depends on the same data, so
                    // it is refreshed too.
                    if (args.ContainsPropertyNames(new string[] { "StoryPoints", "State" }))
                    {
                        SendPropertyChanged("UnratedStories");
                        SendPropertyChanged("RatedStories");
                        SendPropertyChanged("Velocity");
                    }
                }
            }
        }
    }
}
