/*
 * Builds the user story lists for a daily scrum story board from the current iteration. One list
 * is a sorted, kept collection that is merged on each read. The other is a fresh grid of rows
 * holding two stories each. Setting ScrumData through Unity injection subscribes to the data
 * context. Collection changes and some ranking changes then raise UserStoriesAsViewModel, so
 * bindings read it again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Unity;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Extension;

namespace ScrumTable.UI.ViewModel.View {
    public class StackedDailyScrumStoryBoardViewModel : ViewModelBase {
        #region *** Variable Declaration ***
        private ScrumViewModelData _scrumData;
        private ObservableCollection<UserStoryViewModel> _userStoriesViewModel;
        /// <summary>
        /// Exposed through Config and passed to ElementManager to get the States.
        /// </summary>
        private TargetConfig _targetConfig;
        #endregion *** Variable Declaration ***



        /// <summary>
        /// Refreshed on every read while a project and an iteration are loaded; both branches
        /// merge into the same kept list, which stays null until then.
        /// </summary>
        public ObservableCollection<UserStoryViewModel> UserStoriesAsViewModel {
            get {
                var currentProject = ScrumData.CurrentProject;
                if (currentProject != null && ScrumData.CurrentIteration != null) {
                    if (_userStoriesViewModel == null)
                        _userStoriesViewModel = SetUserStoriesOnList(ref _userStoriesViewModel);
                    else
                        _userStoriesViewModel = SetUserStoriesOnList(ref _userStoriesViewModel);
                }

                return _userStoriesViewModel;
            }
        }

        public TargetConfig Config {
            get { return _targetConfig; }
            set { _targetConfig = value; }
        }

        public IEnumerable<ScrumState> States {
            get { return ElementManager.GetStates(Config); }
        }

        /// <summary>
        /// Groups the current iteration's stories into rows of two and pads the last row with null.
        /// For example, three stories give [[s0, s1], [s2, null]] and no stories give an empty
        /// list. New view models are created on every read.
        /// </summary>
        public List<List<UserStoryViewModel>> UserStoriesAsMultipleList {
            get {
                var returnList = new List<List<UserStoryViewModel>>();

                if (_scrumData.CurrentIteration == null)
                    return returnList;

                var stories = _scrumData.CurrentIteration.Stories;

                // i is advanced only in the inner loop, two steps per row, so the outer loop ends
                // once every story has been placed.
                for (var i = 0; i < _scrumData.CurrentIteration.Stories.Count; ) {
                    var nestedList = new List<UserStoryViewModel>();

                    for (var j = 0; j < 2; j++) {
                        nestedList.Add((stories.Count > i) ? new UserStoryViewModel(stories.ElementAt(i)) : null);
                        i++;
                    }

                    returnList.Add(nestedList);
                }

                return returnList;
            }
        }

        [Dependency]
        public ConfigManager ConfigManager { get; set; }

        [Dependency]
        public ScrumViewModelData ScrumData {
            get { return _scrumData; }
            // Each assignment subscribes handlers to the new value's DataContext events.
            set {
                _scrumData = value;

                // Data
                ScrumData.DataContext.CollectionChanged += OnDataContextCollectionChanged;
                ScrumData.DataContext.ElementChanged += OnDataContextElementChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from the DataContext of the ScrumData currently held.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Data
            ScrumData.DataContext.CollectionChanged -= OnDataContextCollectionChanged;
            ScrumData.DataContext.ElementChanged -= OnDataContextElementChanged;

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Builds a view model for each story in the current iteration; the caller has already
        /// checked that the iteration is not null. The first call points the ref argument at the
        /// new list; later calls merge into the existing instance. It then sorts by stack rank and
        /// returns the same instance it assigned.
        /// </summary>
        private ObservableCollection<UserStoryViewModel> SetUserStoriesOnList(ref ObservableCollection<UserStoryViewModel> listUserStories) {
            var listRefreshStories = ScrumData.CurrentIteration.Stories.Select(x => new UserStoryViewModel(x));
            var newUserStoryList = new ObservableCollection<UserStoryViewModel>(listRefreshStories);


            // Combine list to property
            // Lazy instantiate
            if (listUserStories == null)
                listUserStories = newUserStoryList;
            else
                listUserStories.UnionToLeft(newUserStoryList);
            listUserStories.SortDomainItems();
            

            return listUserStories;
        }

        private void OnDataContextElementChanged(object sender, PropertyChangedEventArgs e) {
            // Only DomainChangedEventArgs are inspected; any other element change event is
            // ignored.
            var domainEvent = e as DomainChangedEventArgs;
            if (domainEvent == null) return;

            // If only rank of userstory is changed on current iteration refresh list
            if (domainEvent.ContainsType<UserStory>(false) && domainEvent.ContainsPropertyName("Ranking") && domainEvent.ContainsType<Iteration>(true))
                SendPropertyChanged("UserStoriesAsViewModel");
        }

        /// <summary>
        /// Every collection change in the data context triggers a rebuild of the story list.
        /// </summary>
        private void OnDataContextCollectionChanged(object sender, DomainCollectionChangedEventArgs e) {
            SendPropertyChanged("UserStoriesAsViewModel");
        }
    }
}
