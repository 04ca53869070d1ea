/*
 * Wraps a Project domain object so the UI can bind to it. Change notifications from the project
 * are relayed as this view model's own, and child collections are wrapped in their own view models
 * on each read. The constructor subscribes to the project and ReleaseManagedResources
 * unsubscribes. Equality follows the wrapped project.
 */
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel
{
	public class ProjectViewModel : ViewModelBase, IViewModelData<Project>
	{
		readonly Project _project;
		readonly ScrumViewModelData _scrumData;

		#region Data Properties
		#region IViewModelData implementation
		public Project Original
		{
			get { return _project; }
		}
		#endregion

		public string Id { get { return _project.Id; } }

		public string Name
		{
			get { return _project.Name; }
			set
			{
				_project.Name = value;
				SendPropertyChanged("Name");
			}
		}

		public string Parent
		{
			// A project without a parent shows "..." instead of an id.
			get { return _project.Parent == null ? "..." : _project.Parent.Id; }
		}

		public ObservableDomainCollection<IterationViewModel, Iteration> Iterations
		{
			get
			{
				// Each get builds a new collection, so every read yields a separate instance
				// filled from the project's current iterations.
				var result = new ObservableDomainCollection<IterationViewModel, Iteration>();
				// Only iterations receive the shared scrum data; members and stories are wrapped
				// from their domain object alone.
				result.Fill(_project.Iterations, iteration => new IterationViewModel(iteration, _scrumData));
				return result;
			}
		}

		public ObservableDomainCollection<MemberViewModel, Member> Members
		{
			get
			{
				var result = new ObservableDomainCollection<MemberViewModel, Member>();
				result.Fill(_project.Members, member => new MemberViewModel(member));
				return result;
			}
		}

		public ObservableDomainCollection<UserStoryViewModel, UserStory> Stories
		{
			get
			{
				var result = new ObservableDomainCollection<UserStoryViewModel, UserStory>();
				result.Fill(_project.Stories, story => new UserStoryViewModel(story));
				return result;
			}
		}
		#endregion

		#region Construct / Destruct

		public ProjectViewModel(Project project, ScrumViewModelData scrumData)
		{
			_scrumData = scrumData;
			_project = project;
			// subscribe any child
			_project.PropertyChanged += OnProjectPropertyChanged;
		}

		protected override void ReleaseManagedResources()
		{
			// The project is shared with the data context and the other view models, so it is
			// left alive; only the handler is removed.
			_project.PropertyChanged -= OnProjectPropertyChanged;
			
			// Call base, to release pending Bind - request etc
			base.ReleaseManagedResources();
		}
		#endregion

		public void Save()
		{
			Original.Save();
		}
		
		void OnProjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Relays under the same property name, so bindings to a property such as Name refresh
			// when the project itself raises the change.
			SendPropertyChanged(e.PropertyName);
		}

		#region Equality members

		public bool Equals(ProjectViewModel other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Two distinct view models over the same project compare equal.
			return Equals(other._project, _project);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Exact type match, so an instance of a derived type never equals a ProjectViewModel.
			if (obj.GetType() != typeof (ProjectViewModel)) return false;
			return Equals((ProjectViewModel) obj);
		}

		public override int GetHashCode()
		{
			// Uses the project's hash so that equal view models hash alike.
			return _project != null ? _project.GetHashCode() : 0;
		}

		public static bool operator ==(ProjectViewModel left, ProjectViewModel right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(ProjectViewModel left, ProjectViewModel right)
		{
			return !Equals(left, right);
		}
		#endregion
	}
}
