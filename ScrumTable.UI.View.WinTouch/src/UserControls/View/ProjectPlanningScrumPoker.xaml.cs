/*
 * Code-behind for a Surface planning-poker view that passes touch, drag-drop and selection events
 * to its view model. Unity injects the container and the view model, and Model is only a typed
 * wrapper over the base ViewModel. A story dropped on the rated list, or the selected story when a
 * tag touches the view, opens a PlanningPoker control on the app screen, but only while it has no
 * story points. A chosen number card then writes its value into the selected story. Dropping a
 * story back on the unrated list clears its points.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Unity;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.Extension;
using ScrumTable.UI.View.WinTouch.UserControls.PlanningPoker;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.View;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
	/// <summary>
	/// Interaction logic for ProjectPlanningScrumPoker.xaml
	/// </summary>
	public partial class ProjectPlanningScrumPoker : ScrumUserControl
	{
		/// <summary>
		/// ShowPoker resolves AppScreen through this container, so it must be injected before any
		/// poker can open.
		/// </summary>
		[Dependency]
		public IUnityContainer Container
		{
			get;
			set;
		}

		[Dependency]
		public ProjectPlanningScrumPokerViewModel Model
		{
			get
			{
				// A direct cast, so it throws if ViewModel holds any other type.
				return (ProjectPlanningScrumPokerViewModel)ViewModel;
			}
			set
			{
				ViewModel = value;
			}
		}

		public ProjectPlanningScrumPoker()
		{
			InitializeComponent();

			// Both lists allow dragging only for UserStoryViewModel items.
			StoriesUnrated.CanDragDrop = obj => (obj is UserStoryViewModel).ConvertBoolToEnum();
			StoriesRated.CanDragDrop = obj => (obj is UserStoryViewModel).ConvertBoolToEnum();

			ScrollViewListVelocity.ScrollToBottom();
		}

		private void ShowPoker(UserStoryViewModel model)
		{
			if (model != null)
			{
				// Stories that already have points are skipped, and the story is selected before
				// the poker opens so that later card choices apply to it.
				if (!model.StoryPoints.HasValue)
				{
					Model.SelectedUserStory = model;
					Container.Resolve<AppScreen>().AddItem(new PlanningPoker.PlanningPoker
					{
						DataContext = model
					}, true);
				}
			}
		}

		private void OnRootTouchDown(object sender, TouchEventArgs e)
		{
			// Only touches with a recognized tag open the poker, and plain finger touches are
			// ignored.
			if (e.TouchDevice.GetIsTagRecognized())
			{
				ShowPoker(Model.SelectedUserStory as UserStoryViewModel);
			}
		}

		private void ShowCardClick(object sender, RoutedEventArgs e)
		{
			Model.IsCardShow = true;
		}

		private void ShowSprintClick(object sender, RoutedEventArgs e)
		{
			Model.IsCardShow = false;
		}

		private void OnOpenStoriesDrop(object sender, SurfaceDragDropEventArgs e)
		{
			// Clearing the points makes the story unrated again, so ShowPoker will accept it.
			if (e.Cursor.Data is UserStoryViewModel)
			{
				((UserStoryViewModel) e.Cursor.Data).StoryPoints = null;
			}
		}

		private void OnUserStorySelected(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ScrumPokerCard && Model.SelectedUserStory != null && Model.SelectedUserStory is UserStoryViewModel)
			{
				((UserStoryViewModel)Model.SelectedUserStory).StoryPoints = ((ScrumPokerCard)e.Parameter).Number;
			}
		}

		private void OnOpenRankedStoriesDrop(object sender, SurfaceDragDropEventArgs e)
		{
			var userStory = e.Cursor.Data as UserStoryViewModel;
			if (userStory != null)
			{
				if (!userStory.StoryPoints.HasValue)
				{
					ShowPoker(e.Cursor.Data as UserStoryViewModel);
				}
			}
		}

		private void OnIterationFilterChanged(object sender, SelectionChangedEventArgs e)
		{
			var combobox = sender as ComboBox;
			if (combobox != null)
			{
				if (combobox.SelectedItem is Iteration)
				{
					Model.SelectedIteration = (Iteration)combobox.SelectedItem;
				}
				else
				{
					// Any selection that is not an Iteration, including none, clears the filter.
					Model.SelectedIteration = null;
				}
			}
		}

		private void OnVelocityClick(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is VelocityIterationData)
			{
				// Clicking the iteration that is already selected clears the filter, so a second
				// click toggles it off.
				if (Model.SelectedIteration == ((VelocityIterationData) e.Parameter).Iteration)
				{
					Model.SelectedIteration = null;
				}
				else
				{
					Model.SelectedIteration = ((VelocityIterationData)e.Parameter).Iteration;
				}
			}
		}

		private void OnScrumPokerCardSelected(object sender, SelectionChangedEventArgs e)
		{
			var card = ((SurfaceDragDropListBox)sender).SelectedItem as ScrumPokerCard;
			// Only cards of type Number set points, and other card types leave the estimate
			// unchanged.
			if (card != null && Model.SelectedUserStory is UserStoryViewModel && card.CardType == ScrumPokerCardType.Number)
			{
				((UserStoryViewModel)Model.SelectedUserStory).StoryPoints = card.Number;
			}
		}
	}
}
