/*
 * Wraps an Iteration for binding. Name, StartTime and EndTime write through to the domain object
 * and raise change notifications. Stories is built lazily as a domain-backed collection of user
 * story view models. ItemsOnIteration is rebuilt on each read from the filtered stories and, when
 * configured, the bugs, then merged into one kept collection. The constructor subscribes to the
 * iteration's property and collection events, and ReleaseManagedResources removes those handlers
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Extension;

namespace ScrumTable.UI.ViewModel {
	public class IterationViewModel : ViewModelBase, IViewModelData<Iteration> {
		#region Variable Declaration

		private readonly Iteration _iteration;

		/// <summary>
		/// Only set through TotalStoryPoints, normally by UpdateTotalStoryPoints; it is not derived
		/// automatically.
		/// </summary>
		private double? _totalStoryPoints;

		private ObservableDomainCollection<UserStoryViewModel, UserStory> _stories;

        /// <summary>
        /// Supplies configuration, the filter and the current iteration; it is dereferenced by
        /// Stories and ItemsOnIteration, so it must not be null.
        /// </summary>
        private ScrumViewModelData _scrumData;
        /// <summary>
        /// The one collection instance that ItemsOnIteration returns. It stays null until the first
        /// read that happens while a current iteration is set.
        /// </summary>
        private ObservableCollection<IScrumItemViewModel<DomainBase>> _storiesRatedIteration;
        
		#endregion ************************ Variable Declaration ************************

		public Iteration Original {
			get { return _iteration; }
		}

        public string Id
        {
            get { return _iteration.Id; }
        }

        public string Name
        {
            get { return _iteration.Name; }
            set { _iteration.Name = value;
                  SendPropertyChanged("Name"); }
        }

        public Iteration Iteration
        {
            get { return _iteration; }
        }

        public string Parent
        {
            // Shows "..." for a top-level iteration, otherwise the parent's Id.
            get { 
                return (_iteration.Parent == null) ? "..." : _iteration.Parent.Id;
            }
        }

        public ObservableDomainCollection<UserStoryViewModel, UserStory> Stories
        {
            get
            {
                if (_stories == null) {
                    // Created on the first read with a stack-rank sorter and filled from the
                    // iteration's stories; later reads return the same instance.
                    _stories = new ObservableDomainCollection<UserStoryViewModel, UserStory>(UserStoryViewModel.GetStackRankSorter(_scrumData.ConfigManager.Config.IsStackRankDescending), _scrumData);
                    _stories.Fill(_iteration.Stories, x => new UserStoryViewModel(x));
                }
                return _stories;
            }
        }

        public ObservableCollection<IScrumItemViewModel<DomainBase>> ItemsOnIteration
        {
            get
            {
                // The check is on the application's current iteration, but the items come from
                // this view model's own _iteration. With no current iteration, the cached list is
                // returned unchanged and may be null.
                if (_scrumData.CurrentIteration != null)
                {
                    // A new view model is created for each story that passes ContainsFilter on
                    // every read.
                    var collectionStories = _iteration.Stories.Where(x => _scrumData.ContainsFilter(x)).Select<UserStory, IScrumItemViewModel<DomainBase>>(x => new UserStoryViewModel(x));
                    // Bugs are shown alongside stories only when the configuration treats bugs as
                    // user stories.
                    if (_scrumData.ConfigManager.Config.IsBugUserStory)
                    {
                        var collectionBugs = _iteration.Bugs.Where(x => _scrumData.ContainsFilter(x)).Select<Bug, IScrumItemViewModel<DomainBase>>(x => new BugViewModel(x));
                        collectionStories = collectionStories.Union(collectionBugs);
                    }

                    // Merges into _storiesRatedIteration in place after the first read and sorts
                    // by stack rank, so bindings keep the same instance.
                    return ViewModelItemObservableCollectionExtensions.CombineList(collectionStories, ref _storiesRatedIteration);
                }
                else
                {
                    return _storiesRatedIteration; 
                }
            }
        }

        public DateTime StartTime
        {
            get { return _iteration.StartTime; }
            set { _iteration.StartTime = value;
                  SendPropertyChanged("StartTime"); }
        }

        public DateTime EndTime
        {
            get { return _iteration.EndTime; }
            set
            {
                _iteration.EndTime = value;
                SendPropertyChanged("EndTime");
            }
        }

        public double? TotalStoryPoints {
            get { return _totalStoryPoints; }
            set { _totalStoryPoints = value;
                  SendPropertyChanged("TotalStoryPoints"); }
        }

        public IterationViewModel(Iteration iteration, ScrumViewModelData scrumData)
		{
            _scrumData = scrumData;
			_iteration = iteration;

			// Forwarding keeps bound properties in step with changes made directly on the domain
			// iteration.
			_iteration.PropertyChanged += OnIterationPropertyChanged;

            // Stories and bugs both report into ItemsOnIteration, which raises its change
            // notification so bindings re-read and rebuild it.
            _iteration.Stories.CollectionChanged += ItemCollectionChanged;
            _iteration.Bugs.CollectionChanged += ItemCollectionChanged;
		}

		/// <summary>
		/// Removes the same handlers the constructor added, then disposes the Stories collection.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			_iteration.PropertyChanged -= OnIterationPropertyChanged;

            _iteration.Stories.CollectionChanged -= ItemCollectionChanged;
            _iteration.Bugs.CollectionChanged -= ItemCollectionChanged;

		    // Reading Stories here creates the collection if it was never read.
		    Stories.Dispose();

			base.ReleaseManagedResources();
		}

		#region ************************ Methoden ************************ 

        public void UpdateTotalStoryPoints() {
            // Sums StoryPoints over the stories and assigns the result through the setter, which
            // raises TotalStoryPoints.
            TotalStoryPoints = Stories.Select(x => x.StoryPoints).Sum();
		}

        public void Save() {
            Original.Save();
        }
        
        /// <summary>
        /// Raising ItemsOnIteration makes bindings read the getter again, which rebuilds and
        /// re-sorts the list with the current ranking settings.
        /// </summary>
        public void Resort() {
            // Update ui
            SendPropertyChanged("ItemsOnIteration");
        }

		#region IObservableObject Member

        private void ItemCollectionChanged(object sender, DomainCollectionChangedEventArgs e)
        {
            SendPropertyChanged("ItemsOnIteration");
		}

		private void OnIterationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			// Re-raises the domain property name unchanged, so a domain change to Name raises Name
			// on this view model.
			SendPropertyChanged(e.PropertyName);
		}

		#endregion ************************ IObservableObject Member ************************ 

		#endregion ************************ Methoden ************************ 
	}
}
