namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using BL.DM.DataManagement;
	using Controls;
	using Microsoft.Surface.Presentation;
	using ViewModel;

	/// <summary>
	/// Represent DropStateControlDrop
	/// </summary>
	public class DropStateControlDrop : UserControl, IDropUserControl
	{
		private readonly Func<object, ScrumState, CanDropResult> _canDrop;
		private readonly ScrumState _state;
		private readonly IScrumItemViewModel<DomainBase> _viewModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="DropStateControlDrop"/> class.
		/// </summary>
		/// <param name="canDrop">The can drop.</param>
		/// <param name="state">The state.</param>
		/// <param name="viewModel">The view model.</param>
		public DropStateControlDrop(Func<object, ScrumState, CanDropResult> canDrop, ScrumState state, IScrumItemViewModel<DomainBase> viewModel)
		{
			this._state = state;
			this._canDrop = canDrop;
			// The handler is registered for the Surface drag-drop event, not the plain WPF Drop
			// event.
			SurfaceDragDrop.AddDropHandler(this, this.OnDropHandler);
			this.Content = new DropStateControl(state);
			// Without AllowDrop no drop reaches this target.
			this.AllowDrop = true;
			this._viewModel = viewModel;
		}

		private void OnDropHandler(object sender, SurfaceDragDropEventArgs args)
		{
			// The item's state changes only on a Yes answer; any other result leaves it untouched.
			if (this.CanDrop(args.Cursor.Data) == CanDropResult.CanDrop)
			{
				this._viewModel.State = this._state;
			}
		}

		/// <summary>
		/// Gets the get root control.
		/// </summary>
		/// <value>The get root control.</value>
		public FrameworkElement GetRootControl
		{
			// The cast assumes Content is still the DropStateControl set in the constructor.
			get { return ((DropStateControl)this.Content).DropRoot; }
		}

		/// <summary>
		/// Gets a value indicating whether [show icon withbackground].
		/// </summary>
		/// <value>
		/// <c>true</c> if [show icon withbackground]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowIconWithbackground
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether this instance if the specified object is equal the requiered type.
		/// </summary>
		/// <param name="objectToDrop">The object to drop.</param>
		/// <returns>
		///   <c>true</c> if the object is allowed; otherwise, <c>false</c>.
		/// </returns>
		public CanDropResult CanDrop(object objectToDrop)
		{
			// The target's own state is passed along with the dragged data, so one delegate can
			// serve every state target.
			return this._canDrop(objectToDrop, this._state);
		}
	}
}
