namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
	using System;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for DropStateControl.xaml
	/// </summary>	
	public partial class DropStateControl : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DropStateControl"/> class.
		/// </summary>
		public DropStateControl()
		{
			// DataContext is set to the control itself before InitializeComponent, so XAML
			// bindings resolve against this control from the start.
			this.DataContext = this;
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DropStateControl"/> class.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		public DropStateControl(object viewModel)
		{
			this.DataContext = this;
			this.InitializeComponent();
			// The object is shown as label content as is; DropStateControlDrop passes a ScrumState
			// here, not a view model.
			this.StateText.Content = viewModel;
		}

		/// <summary>
		/// Gets or sets the states.
		/// </summary>
		/// <value>The states.</value>
		public Array States { get; set; }

		/// <summary>
		/// Gets the type of the view model.
		/// </summary>
		/// <value>The type of the view model.</value>
		public Type ViewModelType { get; private set; }
	}
}
