/*
 * Builds a touch menu over an element with one drop target per workflow state of a user story,
 * task or bug, and one per allowed value of a single field of that item. Dropping a matching item
 * on a state target sets its state, and dropping one on a value target writes that value into the
 * field. The constructor fills both panels. On first load the menu sizes itself from the target
 * counts and moves the panels above or below and left or right, so it fits inside the screen grid
 * or main window.
 */
namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using BL.DM.DataManagement;
	using Common.Collections;
	using Tool;
	using Util;
	using ViewModel;
	using ViewModel.Data;

	/// <summary>
	/// Represent ContextMenu
	/// </summary>
	public class ContextMenu : UserControl
	{
		/// <summary>
		/// The element the menu opens for; its screen position and size place the menu, and its
		/// height reserves the middle grid row.
		/// </summary>
		private readonly FrameworkElement _parent;
		/// <summary>
		/// State targets and field-value targets each get a horizontal panel; on load both panels
		/// are moved between grid rows.
		/// </summary>
		private readonly StackPanel _listBoxStates;
		private readonly StackPanel _viewModelSpecific;

		/// <summary>
		/// Gets the scrum data.
		/// </summary>
		/// <value>The scrum data.</value>
		public ScrumViewModelData ScrumData
		{
			get
			{
				// Assumes the main window is the AppScreen; any other main window makes this cast
				// throw.
				return ((AppScreen)Application.Current.MainWindow).ScrumData;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextMenu"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="viewModel">The view model.</param>
		public ContextMenu(FrameworkElement parent, object viewModel)
		{
			const double StatePanelHeight = 40;

			this._parent = parent;
			var root = new Grid();
			// Five rows: states above (row 1) or below (row 4), values below (row 3) or above (row
			// 0), and row 2 at least as tall as the parent so the middle stays clear over it.
			root.RowDefinitions.Add(new RowDefinition { MinHeight = StatePanelHeight });
			root.RowDefinitions.Add(new RowDefinition { MinHeight = StatePanelHeight });
			root.RowDefinitions.Add(new RowDefinition { MinHeight = parent.ActualHeight });
			root.RowDefinitions.Add(new RowDefinition { MinHeight = StatePanelHeight });
			root.RowDefinitions.Add(new RowDefinition { MinHeight = StatePanelHeight });
			this._listBoxStates = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top };
			this._viewModelSpecific = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top };

			Grid.SetRow(this._viewModelSpecific, 3);
			Grid.SetRow(this._listBoxStates, 1);

			root.Children.Add(this._listBoxStates);
			root.Children.Add(this._viewModelSpecific);

			// Each supported item kind uses its own type's state list and CanChangeState check;
			// for any other view model both panels stay empty and the menu gets zero width.
			if (viewModel is UserStoryViewModel)
			{
				var userStoryViewModel = (UserStoryViewModel)viewModel;

				foreach (var state in this.ScrumData.CurrentProject.Types.UserStoryType.StateMappings)
				{
					this._listBoxStates.Children.Add(new DropStateControlDrop(UserStoryViewModel.CanChangeState, state, userStoryViewModel));
				}

				DomainCollection<DomainMeta> fieldMetaDatas = ((UserStoryViewModel)viewModel).Original.ItemType.FieldMeta;
				this.AddSpecfic<UserStoryViewModel>(userStoryViewModel, fieldMetaDatas);
			}
			else if (viewModel is TaskViewModel)
			{
				var taskViewModel = (TaskViewModel)viewModel;

				foreach (var state in this.ScrumData.CurrentProject.Types.TaskType.StateMappings)
				{
					this._listBoxStates.Children.Add(new DropStateControlDrop(TaskViewModel.CanChangeState, state, taskViewModel));
				}

				DomainCollection<DomainMeta> fieldMetaDatas = ((TaskViewModel)viewModel).Original.ItemType.FieldMeta;
				// Tasks prefer the Priority field's values; if that field is missing, AddSpecfic
				// falls back to the first listed field with values.
				this.AddSpecfic<TaskViewModel>(taskViewModel, fieldMetaDatas, "Priority");
			}
			else if (viewModel is BugViewModel)
			{
				var bugViewModel = (BugViewModel)viewModel;

				foreach (var state in this.ScrumData.CurrentProject.Types.BugType.StateMappings)
				{
					this._listBoxStates.Children.Add(new DropStateControlDrop(BugViewModel.CanChangeState, state, bugViewModel));
				}

				DomainCollection<DomainMeta> fieldMetaDatas = ((BugViewModel)viewModel).Original.ItemType.FieldMeta;
				this.AddSpecfic<BugViewModel>(bugViewModel, fieldMetaDatas);
			}

			this.Content = root;

			this.HorizontalAlignment = HorizontalAlignment.Left;
			this.VerticalAlignment = VerticalAlignment.Top;

			Point point = parent.PointToScreen(new Point());
			// Provisional position at the parent's screen corner; OnControlLoaded replaces it once
			// sizes are known.
			this.Margin = new Thickness(point.X, point.Y, 0, 0);

			this.Loaded += this.OnControlLoaded;
		}

		/// <summary>
		/// Shows the values of at most one field: the named one if given and found, otherwise the
		/// first field other than State that has allowed values; with none, the value panel stays
		/// empty.
		/// </summary>
		private void AddSpecfic<T>(IScrumItemViewModel<DomainBase> item, DomainCollection<DomainMeta> domainCollection, string name = null)
		{
			if (name != null)
			{
				DomainMeta priorityMeta = domainCollection.TryGetByName(name);
				if (priorityMeta != null)
				{
					this.AddValuesToList<T>(item, priorityMeta);
					return;
				}
			}

			foreach (DomainMeta fieldMetaData in domainCollection)
			{
				if (!EnumerableUtil.IsEmpty(fieldMetaData.AllowedValues) && fieldMetaData.Name != "State")
				{
					this.AddValuesToList<T>(item, fieldMetaData);
					return;
				}
			}
		}

		/// <summary>
		/// One target per allowed value; each accepts only dropped objects of type T and stores the
		/// dropped object in the item under this field's name.
		/// </summary>
		private void AddValuesToList<T>(IScrumItemViewModel<DomainBase> item, DomainMeta meta)
		{
			foreach (var value in meta.AllowedValues)
			{
				var mentaName = meta;
				this._viewModelSpecific.Children.Add(new DropSpecificControl(a => a is T, value, b => item[mentaName.Name] = b));
			}
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			// Each target gets 100 units of width, so 4 states and 3 values make a 400-wide menu.
			this.Height = this._parent.Width + 160;
			this.Width = Math.Max(this._listBoxStates.Children.Count, this._viewModelSpecific.Children.Count) * 100;
			var screenGrid = ViewElementUtils.FindVisualParent(typeof(ScreenGrid), this._parent) as ScreenGrid;

			// Without a ScreenGrid ancestor, free room is measured against the main window.
			FrameworkElement source = screenGrid ?? Application.Current.MainWindow;
			Point translatePoint = this.TranslatePoint(new Point(), source);
			Point pointToScreen = this._parent.PointToScreen(new Point());

			// With more than 100 units to its left the menu is centred over the parent, e.g. width
			// 400 over a 200-wide parent gives offset 100; otherwise its left edge stays on the
			// parent's.
			bool left = translatePoint.X > 100;
			double offsetMenu = left ? (this.Width - this._parent.ActualWidth) / 2 : 0;

			// If less than the menu width remains to the right, shift left so the right edges
			// meet: offset 200 in the same example.
			bool right = source.ActualWidth - translatePoint.X > this.Width;
			offsetMenu = right ? offsetMenu : this.Width - this._parent.ActualWidth;

			if (!left)
			{
				this._listBoxStates.HorizontalAlignment = this._viewModelSpecific.HorizontalAlignment = HorizontalAlignment.Left;
			}

			// Right alignment is set after left, so it wins when both sides are tight.
			if (!right)
			{
				this._listBoxStates.HorizontalAlignment = this._viewModelSpecific.HorizontalAlignment = HorizontalAlignment.Right;
			}

			// Raising by 80 puts the two 40-high top rows above the parent, so row 2 lies over it.
			this.Margin = new Thickness(pointToScreen.X - offsetMenu, pointToScreen.Y - 80, 0, 0);
			// Unhooked so the placement runs only on the first load.
			this.Loaded -= this.OnControlLoaded;

			// States go above the parent when more than 200 units lie above it, else below; values
			// go below when more than 200 lie below, else above.
			Grid.SetRow(this._listBoxStates, translatePoint.Y > 200 ? 1 : 4);
			Grid.SetRow(this._viewModelSpecific, (source.ActualHeight - translatePoint.Y) > 200 ? 3 : 0);
		}
	}
}
