/*
 * Builds a daily-scrum touch board from the view model. For each scrum state it adds a grid column
 * holding two drag-and-drop list boxes and a rotated label with the state's name. The upper list
 * (row 3) binds to an even index of the model's Collections, and the lower list (row 4) binds to
 * the next index. Dropping an item onto either list sets the item's state. The upper list also
 * assigns the item to the model's current member, and the lower list clears the assignee. Setting
 * Config starts the build, so Model must already be set.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Unity;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.View.CustomControl;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.View;

#endregion

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
	/// <summary>
	/// Interaction logic for DailyScrumIndividualReport.xaml
	/// </summary>
	public partial class DailyScrumIndividualReport
	{
		#region Properties

		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public DailyScrumIndividualReportViewModel Model
		{
			get { return (DailyScrumIndividualReportViewModel)ViewModel; }
			set { ViewModel = value; }
		}

		public TargetConfig Config
		{
			get
			{
				return Model.Config;
			}
			set
			{
				// Config is stored on Model, so setting it before Model is injected would fail
				// here.
				Model.Config = value;
				// CreateBoard only appends columns and children and never clears them, so each
				// call adds another full set.
				CreateBoard();
			}
		}

		#endregion

		#region Constructors

		public DailyScrumIndividualReport()
		{
			InitializeComponent();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Both clocks are disposed before the base class releases its own managed resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			Clock.Dispose();
			ClockGlobal.Dispose();
			base.ReleaseManagedResources();
		}

		#endregion

		#region Private Methods

		private void CreateBoard()
		{
			if (Model == null)
			{
				return;
			}

			// colIndex advances by two per state. State 0 uses Collections[0] and [1], and state 1
			// uses [2] and [3].
			var colIndex = 0;

			foreach (ScrumState scrumState in Model.States)
			{
				RootGrid.ColumnDefinitions.Add(new ColumnDefinition());

				SurfaceDragDropListBox listboxNew = CreateList();
				// Count - 1 targets the column that was just added for this state.
				Grid.SetColumn(listboxNew, RootGrid.ColumnDefinitions.Count - 1);
				Grid.SetRow(listboxNew, 3);
				RootGrid.Children.Add(listboxNew);
				SurfaceDragDropListBox listboxDone = CreateList();
				Grid.SetColumn(listboxDone, RootGrid.ColumnDefinitions.Count - 1);
				Grid.SetRow(listboxDone, 4);
				RootGrid.Children.Add(listboxDone);

				var label = new Label
				            {
				            	FontSize = 60,
				            	FontWeight = FontWeights.Bold,
				            	Opacity = 0.25,
				            	AllowDrop = false,
				            	IsHitTestVisible = false,
				            	HorizontalAlignment = HorizontalAlignment.Center,
				            	VerticalAlignment = VerticalAlignment.Center,
				            	LayoutTransform = new RotateTransform(90),
				            	Content = scrumState.Name
				            };
				Grid.SetColumn(label, RootGrid.ColumnDefinitions.Count - 1);
				// The label spans rows 3 and 4 so it sits behind both lists of the column. ZIndex
				// 1 draws it on top, and turning off hit-testing keeps it from catching touches or
				// drops.
				Grid.SetRowSpan(label, 2);
				Grid.SetRow(label, 3);
				Panel.SetZIndex(label, 1);

				RootGrid.Children.Add(label);

				SetChangeState(listboxNew, scrumState);
				SetChangeState(listboxDone, scrumState);

				// This local copy gives each drop handler the state of its own column.
				ScrumState stateValue = scrumState;
				// The final argument is true for the upper list, so a drop there assigns the
				// current member, while the lower list passes false.
				SurfaceDragDrop.AddDropHandler(listboxNew, (sender, e) => MoveItemTo(sender, e, stateValue, true));
				SurfaceDragDrop.AddDropHandler(listboxDone, (sender, e) => MoveItemTo(sender, e, stateValue, false));

				BindingUtil.BindSourcePath(
					listboxNew,
					ItemsControl.ItemsSourceProperty,
					"Collections[" + colIndex + "]",
					Model);

				BindingUtil.BindSourcePath(
					listboxDone,
					ItemsControl.ItemsSourceProperty,
					"Collections[" + (colIndex + 1) + "]",
					Model);

				colIndex += 2;
			}
		}

		private void SetChangeState(SurfaceDragDropListBox listBox, ScrumState state)
		{
			ScrumState tempState = state;

			// The three checks are combined with a bitwise OR, and a drop only proceeds when the
			// result equals CanDrop.
			Func<object, CanDropResult> canDrag = obj =>
			                                       	TaskViewModel.CanChangeState(obj, tempState)
			                                       	| UserStoryViewModel.CanChangeState(obj, tempState)
			                                       	| BugViewModel.CanChangeState(obj, tempState);

			listBox.CanDragDrop = canDrag;

			// Every item in the list is rendered as a ScrumItemControl.
			listBox.ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ScrumItemControl)) };
		}

		private SurfaceDragDropListBox CreateList()
		{
			// The cell size comes from the configured ControlSize, with X as width and Y as
			// height.
			var listbox = new SurfaceDragDropListBox
			              {
			              	MultipleColumnsRows = true,
			              	IsItemSelectable = false,
			              	AllowDrop = true,
			              	AddOnDrop = false,
			              	MultipleColumnsRowsSize =
			              		new Size(Model.ConfigManager.Config.ControlSize.X, Model.ConfigManager.Config.ControlSize.Y)
			              };

			return listbox;
		}

		private void MoveItemTo(object sender, SurfaceDragDropEventArgs e, ScrumState state, bool addMember)
		{
			var listIn = (SurfaceDragDropListBox)sender;

			// This re-runs the check installed by SetChangeState on the dragged data and ignores
			// anything that is not exactly CanDrop.
			CanDropResult canDropResult = listIn.CanDragDrop(e.Cursor.Data);
			if (canDropResult != CanDropResult.CanDrop)
			{
				return;
			}

			// Check valid effects.
			if (!(e.Cursor.Effects.HasFlag(DragDropEffects.Move) || e.Cursor.Effects.HasFlag(DragDropEffects.Copy)))
			{
				return;
			}

			var item = (IScrumItemViewModel<ScrumItemBase>)e.Cursor.Data;
			// The state change and the assignee change are captured together as one undo action,
			// labelled with the item's name.
			using (item.Original.Context.UndoManager.CaptureUndoRedoAction(item.Name))
			{
				item.State = state;
				// Passing null unassigns the item, which is what a drop into the lower list does.
				item.AssignedMember = addMember ? Model.CurrentMember : null;
			}
		}

		#endregion

		#region EventHandling

		private void OnSurfaceListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clock restarts whenever a different member is selected.
			Clock.Reset();
		}

		private void OnNextButtonClick(object sender, RoutedEventArgs e)
		{
			// The index advances until the last member and then wraps to the first. With three
			// members, index 2 goes back to 0.
			if (MembersListBox.SelectedIndex < MembersListBox.Items.Count - 1)
			{
				MembersListBox.SelectedIndex++;
			}
			else
			{
				MembersListBox.SelectedIndex = 0;
			}
			MembersListBox.ScrollIntoView(MembersListBox.SelectedItem);
		}

		#endregion
	}
}
