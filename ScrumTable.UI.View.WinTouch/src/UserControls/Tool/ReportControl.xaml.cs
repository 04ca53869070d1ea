/*
 * Shows a selected report and lets the user pick another through a selector that opens as a
 * scattered item on the app screen. A select click opens the selector and keeps at most one open.
 * Choosing a report sets the model's SelectedReport by name, and the selector is torn down when
 * its item unloads or the control is released. A 30-minute timer, started on first load, reassigns
 * the current report, and a click or tap accepted by ClickUtil opens the report image as its own
 * scattered item.
 */
namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;
	using Config.ElementManagement;
	using Unity;
	using Microsoft.Surface.Presentation.Controls;
	using UI.View.Util;
	using UI.ViewModel.Tools;
	using ViewModel;

	/// <summary>
	/// Interaction logic for ReportControl.xaml
	/// </summary>
	public partial class ReportControl : ScrumUserControl
	{
		/// <summary>
		/// Touch and mouse clicks are tracked separately, so one kind of input does not disturb the
		/// other's click check.
		/// </summary>
		private readonly ClickUtil _clickReportUtilTouch = new ClickUtil();
		private readonly ClickUtil _clickReportUtil = new ClickUtil();
		private readonly System.Windows.Threading.DispatcherTimer _reloadTimer = new System.Windows.Threading.DispatcherTimer();
		/// <summary>
		/// The scattered item hosting the open selector, or null when none is open; DisposeItem
		/// needs it non-null.
		/// </summary>
		private ScatterViewItem _selectorItem;

		/// <summary>
		/// Gets or sets the selected values.
		/// </summary>
		/// <value>The selected values.</value>
		public Dictionary<string, object> SelectedValues { get; set; }

		/// <summary>
		/// Gets or sets the model.
		/// </summary>
		/// <value>The model.</value>
		[Dependency]
		public ViewModelReportControl Model
		{
			// Unity injects the model through this property, and it is kept as the DataContext so
			// bindings resolve against it.
			get
			{
				return (ViewModelReportControl)this.DataContext;
			}

			set
			{
				this.DataContext = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportControl"/> class.
		/// </summary>
		public ReportControl()
		{
			this.InitializeComponent();
			this.Loaded += this.OnLoaded;
			this._reloadTimer.Interval = System.TimeSpan.FromMinutes(30);
			this._reloadTimer.Tick += this.OnReloadTimerTick;
		}

		/// <summary>
		/// Releases the managed resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			// Closes any open selector before the timer stops.
			if (this._selectorItem != null)
			{
				this.DisposeItem(this._selectorItem.FindVisualChild<WpfReportSelector>().Model);
			}

			this._reloadTimer.Stop();
			base.ReleaseManagedResources();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= this.OnLoaded;
			this._reloadTimer.Start();
		}

		private void OnSelectClick(object sender, RoutedEventArgs e)
		{
			// Each select click first closes the current selector, so repeated clicks never leave
			// two open.
			if (this._selectorItem != null)
			{
				this.DisposeItem(this._selectorItem.FindVisualChild<WpfReportSelector>().Model);
			}

			var reportSelect = this.Model.Container.Resolve<WpfReportSelector>();
			reportSelect.IsSelectMode = true;
			// The selector opens at the main window's centre, converted to screen coordinates.
			this._selectorItem = this.Model.Container.Resolve<AppScreen>().AddScatteredItem(reportSelect, Application.Current.MainWindow.PointToScreen(new Point(Application.Current.MainWindow.Width / 2, Application.Current.MainWindow.Height / 2)), true, true, this.Model.Name, true);
			reportSelect.Model.ReportSelected += this.OnReportSelected;
			this._selectorItem.Unloaded += this.OnItemUnloaded;
		}

		private void OnReloadTimerTick(object sender, System.EventArgs e)
		{
			// Assigning the same report again makes the model's setter run anew every 30 minutes.
			if (this.Model.SelectedReport != null)
			{
				this.Model.SelectedReport = this.Model.SelectedReport;
			}
		}

		private void OnItemUnloaded(object sender, RoutedEventArgs e)
		{
			// Cleans up when the selector's item leaves the visual tree.
			if (this._selectorItem != null)
			{
				this.DisposeItem(this._selectorItem.FindVisualChild<WpfReportSelector>().Model);
			}
		}

		private void DisposeItem(ViewModelReportSelector reportSelector)
		{
			// Removes the item, drops both handlers and clears the field; every caller checks that
			// the field is non-null first.
			this.Model.Container.Resolve<AppScreen>().RemoveScattertItem(this._selectorItem);
			reportSelector.ReportSelected -= this.OnReportSelected;
			this._selectorItem.Unloaded -= this.OnItemUnloaded;
			this._selectorItem = null;
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			this.Model.SelectedReport = null;
		}

		private void OnReportSelected(object sender, ReportSelectEventArgs e)
		{
			// Ignores selections once the selector is closed; the report is looked up by name
			// rather than taken from the event.
			if (this._selectorItem != null)
			{
				this.Model.SelectedReport = ElementManager.GetReport(e.Report.Name);
			}
		}

		private void OnReportClicked(object sender, TouchEventArgs e)
		{
			// The event is marked handled only when an image was opened.
			e.Handled = this.ShowImageScatterItem(e, true);
		}

		private void OnReportClicked(object sender, MouseButtonEventArgs e)
		{
			e.Handled = this.ShowImageScatterItem(e, false);
		}

		private bool ShowImageScatterItem(InputEventArgs args, bool isTouch)
		{
			// A control with no presentation source is not on screen, so the click is ignored.
			if (PresentationSource.FromVisual(this) == null)
			{
				return false;
			}

			// Only a click that ClickUtil accepts for time and place opens the image.
			if (isTouch ? !this._clickReportUtilTouch.IsClickInTimeAndPlace(args) : !this._clickReportUtil.IsClickInTimeAndPlace(args))
			{
				return false;
			}

			var appScreen = (AppScreen)Application.Current.MainWindow;
			appScreen.AddReportImageToScatterItem(this.Model.SelectedReportUri, this.Model.SelectedReportPost);
			return true;
		}
	}
}
