using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Unity;
using Microsoft.Surface;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.CustomControl;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.UserControls.Manager;
using ScrumTable.UI.ViewModel;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Forms = System.Windows.Forms;
using ScrumTable.UI.View.WinTouch.UserControls;
using ScrumTable.UI.View.WinTouch.UserControls.View;
using ScrumTable.UI.View.WinTouch.UserControls.Tool;
using ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast;
using ScrumTable.UI.View.WinTouch.Properties;
using ScrumTable.UI.View.WinTouch.UserControls.Menu;
using ScrumTable.UI.View.WinTouch.UserControls.View.Screens;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.Common.Monitoring;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.Common.Collections;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Logging;
using ScrumTable.UI.ViewModel.Tools.Toast;
using Window = System.Windows.Window;

namespace ScrumTable.UI.View.WinTouch
{
	public partial class AppScreen : Window, IRunTaskWithGuiSupplie, IAppScreen
	{
		#region Fields

		private IUnityContainer _container;
		private bool _isDisabled;
		private ConfigManager _configManager;

		#endregion

		#region Properties

		/// <summary>
		/// Sets the navigation controller and registers the navigation events.
		/// </summary>
		[Dependency]
		public ScrumController NaviController
		{
			set
			{
				value.ChangedView += OnChangedView;
				value.LoggedOut += OnLoggedOut;
				value.DataLogOut += OnLoggedOut;
				value.LoggedIn += OnLoggedIn;
				// The handlers are subscribed before GoTo, so the ChangedView raised for the start
				// screen is already handled. Each assignment adds another set of handlers.
				value.GoTo(NavigationTarget.StartView);
			}
		}

		/// <summary>
		/// The control which publishes the toasts.
		/// </summary>
		public ToastPublisherControl ToastControl { get; set; }

		/// <summary>
		/// The container of the application.
		/// It is used for resolving objects.
		/// </summary>
		public IUnityContainer Container
		{
			get { return _container; }
			set { _container = value; }
		}

		/// <summary>
		/// The data of the current session.
		/// </summary>
		[Dependency]
		public ScrumViewModelData ScrumData { get; set; }

		/// <summary>
		/// Holds the element configurations of the screens.
		/// </summary>
		[Dependency]
		public ElementManager ElementManager { get; set; }

		/// <summary>
		/// The ConfigManager holds the specified config by the User.
		/// </summary>
		[Dependency]
		public ConfigManager ConfigManager
		{
			get { return _configManager; }
			set
			{
				value.ChangedScreenSettings += OnScreenSettingChanged;
				_configManager = value;

				// _configManager is assigned first because AllScreens reads ConfigManager.Config.
				// With onlyArrangeGrid set, this only sizes the window and main grids. The
				// per-monitor grids are built on log-in or on later setting changes.
				CreateScreenGrids(true);
			}
		}

		/// <summary>
		/// Gets if the window is rotated.
		/// </summary>
		public bool IsRotated { get; private set; }

		#endregion

		/// <summary>
		/// Creates a new instance of <see cref="AppScreen" />.
		/// Initializes the container.
		/// </summary>
		/// <param name="container">Is the container of this window. Is often used for resolving.</param>
		public AppScreen(IUnityContainer container)
		{
			Container = container;

			InitializeComponent();

			// Starts on the primary working area; the ConfigManager injection later resizes the
			// window to cover all used screens.
			Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
			Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
			Top = 0;
			Left = 0;

			DataContext = this;

			// SystemEvents is static and keeps this window referenced until the handler is removed
			// in OnClosed.
			Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;

			var dropManager = new UserControls.Manager.DropManager(this);
			Icon = Application.Current.Resources["ExeLogo"] as System.Windows.Media.Imaging.BitmapImage;
			Loaded += OnLoaded;
		}

		public IUnityContainer GetUnityContainer() { return Container; }
		/// <summary>
		/// Adds a control to the front grid of the window.
		/// </summary>
		/// <param name="obj">The control to add.</param>
		/// <param name="maxize">Sets the width and height of the internal control to max if true.</param>
		public bool AddItem(System.Windows.Controls.Control obj, bool maxize)
		{
			// Returns false and changes nothing if the control is already a child. With maxize
			// set, the control takes FrontGrid's size, which is the primary screen's bounds.
			if (!FrontGrid.Children.Contains(obj))
			{
				if (maxize)
				{
					obj.Width = FrontGrid.Width;
					obj.Height = FrontGrid.Height;
					obj.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					obj.VerticalAlignment = VerticalAlignment.Top;
				}
				FrontGrid.Children.Add(obj);
				return true;
			}
			return false;
		}

		public bool RemoveItem(System.Windows.UIElement obj)
		{
			if (FrontGrid.Children.Contains(obj))
			{
				FrontGrid.Children.Remove(obj);
				return true;
			}
			return false;
		}

		public void RemoveScattertItem(ScatterViewItem item)
		{
			// dipose scatterview item content
			var control = item.FindVisualChild<ScrumUserControl>();
			if (control != null)
			{
				control.Dispose();
			}

			// remove scatterview item
			ItemView.Items.Remove(item);
		}

		/// <summary>
		/// Focus moves to the window first so it does not remain on an element that is about to be
		/// removed.
		/// </summary>
		private void RemoveAllDataItems()
		{
			FocusManager.SetFocusedElement(this, this);
			// Iterates backwards because each removal shifts the indices of the later items.
			for (int i = ItemView.Items.Count - 1; i >= 0; i--)
			{
				var item = ItemView.Items[i] as ScatterViewItem;
				RemoveScattertItem(item);
			}
			ItemView.Items.Clear();
			for (int i = FrontGrid.Children.Count - 1; i >= 0; i--)
			{
				var ele = FrontGrid.Children[i];
				// Disposable front elements are disposed before they are detached.
				if (ele is IDisposable)
					((IDisposable)ele).Dispose();
				RemoveItem(ele);

			}
			FrontGrid.Children.Clear();

		}

		/// <summary>
		/// Adds an image to the ScatterView component.
		/// </summary>
		/// <param name="imageToShow">The image to show.</param>
		public void AddImageScatterItem(System.Drawing.Image imageToShow)
		{
			if (imageToShow == null) return;

			var converter = new ConverterBitMapToImageSource();
			var imageWarper = new ScrumUserControl() { Content = new Image() { Source = (ImageSource)converter.Convert(imageToShow, typeof(ImageSource), null, null) }, Width = imageToShow.Width, Height = imageToShow.Height };
			// The spawn point is the window center in window coordinates.
			var spawnPoint = new System.Windows.Point(Width / 2, Height / 2);
			AddScatteredItem(imageWarper, spawnPoint, false);
		}

		/// <summary>
		/// Open a report with the default spawn point at half width and height.
		/// </summary>
		/// <param name="uriToShow">The Url of the image.</param>
		/// <param name="postInformation">The post information to make post Request.</param>
		public void AddReportImageToScatterItem(Uri uriToShow, string postInformation)
		{
			// The window center is converted to screen coordinates before spawning.
			AddReportImageToScatterItem(uriToShow, postInformation, this.PointToScreen(new System.Windows.Point(Width / 2, Height / 2)));
		}

		/// <summary>
		/// Open a report.
		/// </summary>
		/// <param name="uriToShow">The Url of the image.</param>
		/// <param name="postInformation">The post information to make post Request.</param>
		/// <param name="center">The spawn point for the report.</param>
		public void AddReportImageToScatterItem(Uri uriToShow, string postInformation, System.Windows.Point center)
		{
			if (uriToShow == null) return;

			var tempImage = new WebAsyncImage { WebPostWebPair = new Pair<Uri, string>(uriToShow, postInformation), ClipWhiteBorderRightBottom = true };
			var imageWarper = new ScrumUserControl() { Content = tempImage };
			imageWarper.Width = imageWarper.Width == 0 ? imageWarper.Width : 800;
			imageWarper.Height = imageWarper.Height == 0 ? imageWarper.Height : 600;
			AddScatteredItem(imageWarper, center, false);
		}

		/// <summary>
		/// Adds an image from uri to the ScatterView component and shows an image.
		/// </summary>
		/// <param name="uriToShow">The uri to the image to show.</param>
		public void AddUriImageToScatterItem(Uri uriToShow)
		{
			if (uriToShow == null) return;

			var image = new WebAsyncImage { UriBitmap = uriToShow };
			var imageWarper = new ScrumUserControl() { Content = image };
			var spawnPoint = new System.Windows.Point(Width / 2, Height / 2);
			imageWarper.Width = imageWarper.Width == 0 ? imageWarper.Width : 800;
			imageWarper.Height = imageWarper.Height == 0 ? imageWarper.Height : 600;
			AddScatteredItem(imageWarper, this.PointToScreen(spawnPoint), false);
		}

		public void ShowToolTip(ScatterViewItem element, System.Windows.Controls.Control control, string toolTipText)
		{
			var toolTip = new System.Windows.Controls.Label()
			                    	{
			                    		Content = toolTipText,
			                    		FontSize = 15,
			                    		LayoutTransform = new System.Windows.Media.RotateTransform(element.Orientation + 90),
			                    		Effect = new System.Windows.Media.Effects.DropShadowEffect()
			                    	};

			// Offsets the label by the control's height along the item's orientation. Example: at
			// 0 degrees the label sits at (x, y + height). At 90 degrees it sits at (x - height,
			// y).
			double x = control.ActualHeight;
			double xTrans = Math.Cos(element.Orientation / 180 * Math.PI) * x;
			double yTrans = Math.Sin(element.Orientation / 180 * Math.PI) * x;

			// TransformToAncestor throws when the control is not inside the main window's visual
			// tree.
			System.Windows.Point location = control.TransformToAncestor(Application.Current.MainWindow).Transform(new System.Windows.Point(0, 0));
			double newX = location.X - yTrans;
			double newY = location.Y + xTrans;

			toolTip.VerticalAlignment = VerticalAlignment.Top;
			toolTip.HorizontalAlignment = HorizontalAlignment.Left;
			toolTip.Margin = new Thickness(newX, newY, 0, 0);

			// The tooltip is removed on the first manipulation of the item. Later deltas find
			// nothing to remove, so RemoveItem just returns false. Every call adds another handler
			// to the item.
			element.ManipulationDelta += (o, args) => RemoveItem(toolTip);

			AddItem(toolTip, false);
		}

		/// <summary>
		/// Adds an ScatterItem.
		/// </summary>
		/// <param name="obj">The scrum user control to add.</param>
		/// <param name="center">The center of the item to spwan.</param>
		/// <param name="border">If it has a border.</param>
		public void AddScatteredItem(ScrumUserControl obj, System.Windows.Point center, bool border)
		{
			AddScatteredItem(obj, center, border, true, null, false);
		}

		/// <summary>
		/// Adds an ScatterItem.
		/// </summary>
		/// <param name="obj">The scrum user control to add.</param>
		/// <param name="center">The center of the item to spwan.</param>
		/// <param name="border">If it has a border.</param>
		/// <param name="canScale">Can Scale</param>
		/// <param name="title">Title if available</param>
		/// <param name="isSingleItem">only one instance will be oppend</param>
		/// <param name="centerOnMousePoint">spoons the object over the mouse</param>
		/// <returns>The created scatter view item.</returns> 
		/// <param name="boderBrush">Binding for the border brush of the item.</param>
		/// <param name="bottomText">bottom text displayd at the scatterViewItem</param>
		public ScatterViewItem AddScatteredItem(ScrumUserControl obj, System.Windows.Point center, bool border, bool canScale, string title, bool isSingleItem, bool centerOnMousePoint = false, Binding boderBrush = null, string bottomText = null)
		{
			Logger<NavigationLogger>.InfoFormat(Properties.Resources.LogAppScreenOpenScatteredItem, obj);
			var opener = new ScatteredViewOpener(obj, center, border, canScale, title, isSingleItem, ItemView, this, centerOnMousePoint, boderBrush, bottomText);
			return opener.Item;
		}

		/// <summary>
		/// Rotates the ItemView.
		/// </summary>
		public void Rotate()
		{
			int rotation = 180;

			// The first call rotates to 180. After that the angle flips between 0 and 180, read
			// from ScatteredItemGrid. BackMultiMonitorGrid is not rotated.
			if (ScatteredItemGrid.RenderTransform is RotateTransform)
			{
				rotation = (ScatteredItemGrid.RenderTransform as RotateTransform).Angle == 0 ? 180 : 0;
			}

			// The pivot is the window center at the time of the call.
			ToolGrid.RenderTransform = new RotateTransform(rotation, ActualWidth / 2, ActualHeight / 2);
			BackGrid.RenderTransform = new RotateTransform(rotation, ActualWidth / 2, ActualHeight / 2);
			ScatteredItemGrid.RenderTransform = new RotateTransform(rotation, ActualWidth / 2, ActualHeight / 2);
			FrontGrid.RenderTransform = new RotateTransform(rotation, ActualWidth / 2, ActualHeight / 2);
			// IsRotated stays in step with the angle only as long as Rotate is the only code that
			// sets these transforms.
			IsRotated = IsRotated ? false : true;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// The window closes only from the start screen. On any other screen the close is
			// cancelled and the session data is disconnected instead.
			e.Cancel = (Container.Resolve<ScrumController>().CurrentTarget != NavigationTarget.StartView);
			if (e.Cancel)
				Container.Resolve<ScrumViewModelData>().Disconnect(true);
			base.OnClosing(e);
		}

		public IDisposable RunTaskLoadingBar(Action<IDisposable, IDataImportMonitor> action)
		{
			// The action runs synchronously inside this constructor, before the IDisposable is
			// returned. It receives the same object as both arguments.
			return new RunTaskWithLoadingBar(this, action);
		}

		public void RunSave(Action<SaveState> action)
		{
			// While the GUI is disabled the request is dropped and action is never called.
			if (this._isDisabled) return;
			DisableGui(false);
			var saveEl = new SaveScreen(Container.Resolve<ScrumViewModelData>(),
				(screen, result) =>
					{
						// The save screen is removed and the GUI re-enabled before action runs, so
						// action may start another save or disable the GUI again.
						ToolGrid.Children.Remove(screen);
						EnableGui();
						action(result);
					});

			ToolGrid.Children.Add(saveEl);
		}
		/// <summary>
		/// runs the save screen and changes the user
		/// </summary>
		/// <param name="action">called after save is over</param>
		/// <param name="changeTo">new user for the becaming session</param>
		public void ChangeUser(Action<SaveState> action, Member changeTo)
		{
			if (this._isDisabled) return;
			DisableGui(false);
			var saveEl = new SaveScreen(Container.Resolve<ScrumViewModelData>(),
				(screen, result) =>
				{
					ToolGrid.Children.Remove(screen);
					EnableGui();
					action(result);
				},
				changeTo
				);

			ToolGrid.Children.Add(saveEl);
		}

		private void DisableGui(bool all)
		{
			this._isDisabled = true;
			// Brushes.LightBlue is frozen, so its Opacity can only be set on a clone.
			var brushClone = Brushes.LightBlue.Clone();
			brushClone.Opacity = 0.5;
			ToolGrid.Background = brushClone;
			// ToolGrid stays enabled so the save screen and loading screen inside it keep taking
			// input. Only the other three grids are disabled.
			if (all)
			{
				IsEnabled = true;
				PleaseWait.Visibility = Visibility.Visible;
			}
			BackGrid.IsEnabled = false;
			ScatteredItemGrid.IsEnabled = false;
			FrontGrid.IsEnabled = false;
		}

		private void EnableGui()
		{
			// Resets every flag, so this is the same whether the GUI was disabled with or without
			// the loading screen.
			this._isDisabled = false;
			PleaseWait.Visibility = Visibility.Hidden;
			ToolGrid.Background = null;
			IsEnabled = true;
			BackGrid.IsEnabled = true;
			ScatteredItemGrid.IsEnabled = true;
			FrontGrid.IsEnabled = true;
		}

		public ScreenGrid GetScreenGridForPoint(System.Windows.Point center)
		{
			foreach (ScreenGrid children in BackMultiMonitorGrid.Children)
			{
				// ScreenOffSet is relative to the window's top-left corner, so center must be in
				// window coordinates. Rect.Contains includes edges, so a point on a shared border
				// matches the earlier grid. The result is null when no grid contains the point,
				// which includes single-screen mode.
				if (new Rect(children.ScreenOffSet, new Size(children.Width, children.Height)).Contains(center))
					return children;
			}
			return null;
		}

		/// <summary>
		/// The window spans the bounding box of all used screens. Example: a 1920x1080 primary at
		/// (0,0) and a 1280x1024 screen at (-1280,0) give min (-1280,0) and max (1920,1080), so the
		/// window is placed at Left -1280 and sized 3200x1080. The main grids get a margin of
		/// (1280,0) so they cover the primary screen. ScatteredItemGrid covers the whole 3200x1080.
		/// </summary>
		private void CreateScreenGrids(bool onlyArrangeGrid = false)
		{
			#region Arrange Main Grids To Right Screen

			var min = new System.Windows.Point(double.MaxValue, double.MaxValue);
			var max = new System.Windows.Point(double.MinValue, double.MinValue);
			var screens = AllScreens();
			GetScreenMaxAndMinCorner(ref min, ref max, screens);
			ArrangeGridToMainScreen(min, BackGrid);
			ArrangeGridToMainScreen(min, ToolGrid);
			ArrangeGridToMainScreen(min, FrontGrid);
			ArangeToAllScreens(min, max, ScatteredItemGrid);

			Top = min.Y;
			Left = min.X;
			Width = max.X - min.X;
			Height = max.Y - min.Y;

			#endregion


			// The screen grids are cleared before the loop, so the lookup below only finds grids
			// created earlier in this same pass. A screen that has a multi-screen setting and is
			// already covered by such a grid gets no grid of its own. A screen without a
			// multi-screen setting always gets its own grid.
			DestroyScreenGrids();
			if (onlyArrangeGrid)
				return;

			// With only one screen no screen grids are created.
			if (screens.Length == 1) return;

			// The grids store their screens' settings while they are built; that announcement
			// must not build them again.
			ConfigManager.ChangedScreenSettings -= OnScreenSettingChanged;
			foreach (var screen in screens)
			{
				var multiScreenConfig = this.ConfigManager.GetMultiScreenSettings(screen.DeviceName);
				var foundScreen = BackMultiMonitorGrid.Children.Cast<ScreenGrid>().FirstOrDefault(o => o.MultipleScreen.Contains(screen.DeviceName));
				string args = null;
				if/*- Create new ScreenGrid -*/(multiScreenConfig == null || foundScreen == null)
				{
					var minPoint = new System.Windows.Point(double.MaxValue, double.MaxValue);
					var maxPoint = new System.Windows.Point(double.MinValue, double.MinValue);

					Type controlType;
					Forms.Screen[] screen1;
					if (multiScreenConfig != null)
					{
						// Keeps the connected screens whose DeviceName appears in the setting, in
						// Forms.Screen.AllScreens order. Configured names with no connected screen
						// are dropped.
						screen1 = Forms.Screen.AllScreens.SelectMany(
							tmpScreen => multiScreenConfig.ScreenNames,
							(tmpScreen, screenSetting) => new { tmpScreen, screenSetting })
							.Where(a => a.screenSetting == a.tmpScreen.DeviceName)
							.Select(a => a.tmpScreen).ToArray();

						controlType = multiScreenConfig.StartControlAsType;
					}
					else
					{
						screen1 = new Forms.Screen[] { screen };
						var screenSettings = this.ConfigManager.GetScreenSettings(screen.DeviceName);
						controlType = screenSettings == null ? null : screenSettings.StartControlAsType;
						args = screenSettings == null ? null : screenSettings.Args;
					}

					GetScreenMaxAndMinCorner(ref minPoint, ref maxPoint, screen1);
					foundScreen = new ScreenGrid
					{
						ScreenOffSet = new System.Windows.Point(minPoint.X - min.X, minPoint.Y - min.Y),
						Screen = screen.DeviceName,
						MultipleScreen = screen1.Aggregate(string.Empty, (current, na) => current + ";" + na.DeviceName)
					};
					// The dependencies are injected before the grid gets its size and its start
					// control.
					Container.BuildUp(foundScreen);
					BackMultiMonitorGrid.Children.Add(foundScreen);
					foundScreen.Width = (maxPoint.X - minPoint.X);
					foundScreen.Height = (maxPoint.Y - minPoint.Y);
					foundScreen.Margin = new Thickness(foundScreen.ScreenOffSet.X, foundScreen.ScreenOffSet.Y, 0, 0);
					foundScreen.VerticalAlignment = VerticalAlignment.Top;
					foundScreen.HorizontalAlignment = HorizontalAlignment.Left;
					foundScreen.SetControl(controlType, args);
				}
			}
			ConfigManager.ChangedScreenSettings += OnScreenSettingChanged;
		}

		/// <summary>
		/// Gets all the sceens.
		/// </summary>
		/// <returns>The primary screen only, or all screens if the multi screen mode is enabled.</returns>
		private Forms.Screen[] AllScreens()
		{
			if (!ConfigManager.Config.MultiScreenModeEnabled)
				return new Forms.Screen[] { Forms.Screen.PrimaryScreen };
			return Forms.Screen.AllScreens;
		}

		private static void ArrangeGridToMainScreen(System.Windows.Point leftTopCorner, Grid grid)
		{
			// Windows places the primary screen at virtual (0,0). Shifting by -min therefore puts
			// the grid's origin on the primary screen inside a window whose origin is min.
			grid.Margin = new Thickness(-leftTopCorner.X, -leftTopCorner.Y, 0, 0);
			grid.Width = Forms.Screen.PrimaryScreen.Bounds.Width;
			grid.Height = Forms.Screen.PrimaryScreen.Bounds.Height;
			grid.VerticalAlignment = VerticalAlignment.Top;
			grid.HorizontalAlignment = HorizontalAlignment.Left;
		}

		private static void ArangeToAllScreens(System.Windows.Point min, System.Windows.Point max, Grid grid)
		{
			grid.Margin = new Thickness(0);
			grid.Width = max.X - min.X;
			grid.Height = max.Y - min.Y;
			grid.VerticalAlignment = VerticalAlignment.Top;
			grid.HorizontalAlignment = HorizontalAlignment.Left;
		}

		/// <summary>
		/// Gets the min and max points from the screens.
		/// </summary>
		/// <param name="min">The top left corner of all screens.</param>
		/// <param name="max">The bottom right corner of all screens.</param>
		/// <param name="screens">The screens to get the info from.</param>
		internal static void GetScreenMaxAndMinCorner(ref System.Windows.Point min, ref System.Windows.Point max, IEnumerable<Forms.Screen> screens)
		{
			// min and max are reset here whatever the caller passed. With no screens, min stays at
			// double.MaxValue and max at double.MinValue.
			min = new System.Windows.Point(double.MaxValue, double.MaxValue);
			max = new System.Windows.Point(double.MinValue, double.MinValue);
			foreach (var screen in screens)
			{
				min.X = Math.Min(min.X, screen.Bounds.X);
				min.Y = Math.Min(min.Y, screen.Bounds.Y);
				max.X = Math.Max(max.X, screen.Bounds.X + screen.Bounds.Width);
				max.Y = Math.Max(max.Y, screen.Bounds.Y + screen.Bounds.Height);
			}
		}

		/// <summary>
		/// Destroys all the Screens.
		/// </summary>
		private void DestroyScreenGrids()
		{
			foreach (ScreenGrid child in BackMultiMonitorGrid.Children)
				child.Dispose();

			BackMultiMonitorGrid.Children.Clear();
		}

		/// <summary>
		/// Changes the view to the target.
		/// </summary>
		/// <param name="e">The navigation data holding the target to go to.</param>
		private void ChangeView(NavigationEventArgs e)
		{
			// The Count check short-circuits so ShowTargetInCurrentSplitControl never indexes an
			// empty BackGrid. If the current SplitControl holds the target, only its inner view
			// changes. Otherwise the old control is disposed and replaced, and the second call
			// opens the target inside the new control.
			if (BackGrid.Children.Count == 0 ||
				!ShowTargetInCurrentSplitControl(e))
			{
				if (BackGrid.Children.Count > 0)
					((ScrumUserControl)BackGrid.Children[0]).Dispose();
				BackGrid.Children.Clear();
				BackGrid.Children.Add(GetViewControl(e.Target));
				ShowTargetInCurrentSplitControl(e);
			}
            // Every target except the start screen is stored as the account's last used screen.
            if (e.Target != NavigationTarget.StartView)
                Container.Resolve<LoginAccountManager>().CurrentLoginAccount.LastUsedScreen = (e.Target).ToString();
		}

		private bool ShowTargetInCurrentSplitControl(NavigationEventArgs e)
		{
			if (BackGrid.Children[0] is SplitControl && ((SplitControl)BackGrid.Children[0]).IsTargetInContext(e.Target))
			{
				var control = (SplitControl)BackGrid.Children[0];
				// The target is part of this SplitControl, so it is opened there
				control.OpenTarget(e.Target);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets a control for a target.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <returns>The control to show for the target.</returns>
		private ScrumUserControl GetViewControl(NavigationTarget target)
		{
			Logger<NavigationLogger>.InfoFormat(Properties.Resources.LogStartScrViewChange, target);

			if (target == NavigationTarget.StartView)
			{
				RemoveAllDataItems();
				return Container.Resolve<StartScreenControl>();
			}

			// Dictionary.Add throws on a repeated key, so the children of a meeting entry must
			// have distinct targets. Children with target None are skipped.
			var screens = new Dictionary<NavigationTarget, ScrumUserControl>();
			var ringMenu = Container.Resolve<RingMenu>();
			var meetingEntry = ringMenu.GetMeetingEntry(target);
			if (meetingEntry != null)
			{
				if (meetingEntry.Children.Count == 0)
					screens.Add(meetingEntry.NavigatonTarget, GetControlForTarget(meetingEntry.NavigatonTarget));
				else
				{
					foreach (var c in meetingEntry.Children)
					{
						if (c.NavigatonTarget != NavigationTarget.Null)
							screens.Add(c.NavigatonTarget, GetControlForTarget(c.NavigatonTarget));
					}
				}

				return new SplitControl(ringMenu, screens);
			}

			// A target with no meeting entry falls back to a split control that holds only the
			// scrum map.
			screens.Add(NavigationTarget.ScrumMap, GetScrumMapControl());
			return new SplitControl(ringMenu, screens);
		}

		private ScrumUserControl GetControlForTarget(NavigationTarget target)
		{
			switch (target)
			{
				#region Registration

				case NavigationTarget.RegisterView:
				case NavigationTarget.RegisterViewNoWizard:
					return Container.Resolve<Register>();

				#endregion

				#region Options

				case NavigationTarget.SettingConfig:
				case NavigationTarget.SettingConfigNoWizard:
					return Container.Resolve<ConfigSetting>();

				#endregion

				#region Member Settings

				case NavigationTarget.TeamMemberSettings:
				case NavigationTarget.TeamMemberSettingsNoWizard:
					return Container.Resolve<MemberSetting>();
				#endregion

				#region Project Settings

				case NavigationTarget.ProjectConfig:
				case NavigationTarget.ProjectConfigNoWizard:
					return Container.Resolve<ProjectSetting>();

				#endregion

				#region Scrummap View
				case NavigationTarget.ScrumMap:
					return GetScrumMapControl();
				#endregion

				#region User Stories

				case NavigationTarget.ProjectPlanningUserStories:
					return Container.Resolve<ProjectPlanningUserStories>();

				#endregion

				#region Estimation

				case NavigationTarget.ProjectPlanningScrumPoker:
					return Container.Resolve<ProjectPlanningScrumPoker>();
					
				#endregion

				#region Iterations

				case NavigationTarget.ProjectPlanningIterations:
					return Container.Resolve<ProjectPlanningIterations>();

				#endregion

				case NavigationTarget.SprintPlanningTask:
					return Container.Resolve<SprintPlanningTask>();

				#region Scrumscreens


				// ScrumScreen3 and ScrumScreen4 use the same control type and differ only in the
				// element configuration, which is looked up by the target's name.
				case NavigationTarget.DailyScrumIndividualReport:
					var rw = Container.Resolve<DailyScrumIndividualReport>();
					rw.Config = this.ElementManager.GetTargetConfig(NavigationTarget.DailyScrumIndividualReport.ToString());
					return rw;
				case NavigationTarget.DailyScrumStoryBoard:
					var ts = Container.Resolve<StackedDailyScrumStoryBoard>();
					ts.Config = this.ElementManager.GetTargetConfig(NavigationTarget.DailyScrumStoryBoard.ToString());
					return ts;
				case NavigationTarget.DailyScrumTaskBoard:
					var ds = Container.Resolve<DynamicBoard>();
					ds.Config = this.ElementManager.GetTargetConfig(NavigationTarget.DailyScrumTaskBoard.ToString());
					return ds;
				case NavigationTarget.DailyScrumBoard:
					var dt = Container.Resolve<DynamicBoard>();
					dt.Config = this.ElementManager.GetTargetConfig(NavigationTarget.DailyScrumBoard.ToString());
					return dt;

				#endregion
				// Targets not listed here yield null, and that null is passed on as the screen for
				// that target.
				default:
					return null;
			}
		}

		private ScrumUserControl GetScrumMapControl()
		{
			if (Container.Resolve<ConfigManager>().Config.ShowCustomScrumMap)
				return Container.Resolve<UserControls.View.ScrumMap>();
			else
				return Container.Resolve<UserControls.View.ScrumMap>();
		}

		#region Events

		/// <summary>
		/// Is raised, when the screen is loaded.
		/// Enables the surface input and signals that the application has loaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (SurfaceUtil.IsSurfaceRunning())
			{
				var src = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
				// When no HwndSource is found, IntPtr.Zero is passed on.
				var hWnd = (src != null) ? src.Handle : System.IntPtr.Zero;

				SurfaceKeyboard.SuppressTextInputPanel(hWnd);
				Microsoft.Surface.Presentation.Input.TouchExtensions.EnableSurfaceInput(this);
			}
			ApplicationServices.SignalApplicationLoadComplete();
			// The handler removes itself, so Surface setup and the load-complete signal run once.
			// The signal is sent even when Surface is not running.
			Loaded -= OnLoaded;
		}

		/// <summary>
		/// Invokes when screensettings has changed.
		/// </summary>
		private void OnScreenSettingChanged(object sender, EventArgs e)
		{
			CreateScreenGrids(false);
		}

		/// <summary>
		/// Removes all items and the screen grids after a log out.
		/// </summary>
		private void OnLoggedOut(object sender, EventArgs e)
		{
			// Log-out undoes log-in in reverse: the error publisher goes first, then the items,
			// then the screen grids.
			Container.Resolve<ViewModelToastScreen>().RemovePublisher(ToastType.Error);
			RemoveAllDataItems();
			DestroyScreenGrids();
		}

		private void OnLoggedIn(object sender, EventArgs e)
		{
			// The screen grids are rebuilt from the current login's settings before errors are
			// published again.
			CreateScreenGrids(false);
			Container.Resolve<ViewModelToastScreen>().AddErrorPublisher();

			// set the initial member colors
			Container.Resolve<LoginAccountManager>().CurrentLoginAccount.MemberColors.SetInitColors();
		}

		protected override void OnClosed(EventArgs e)
		{
			Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
			base.OnClosed(e);
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			CreateScreenGrids(false);
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Bound to KeyUp. Enter moves focus to the next element, except in multi-line text
			// boxes and rich text boxes, where it still inserts a line.
			UIElement keyEventOrigin = e.OriginalSource as UIElement;
			if (e.Key == Key.Return)
			{
				if ((keyEventOrigin is TextBox && ((TextBox)keyEventOrigin).AcceptsReturn) ||
					keyEventOrigin is RichTextBox ||
					keyEventOrigin == null)
					return;
				e.Handled = true;
				keyEventOrigin.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void OnChangedView(object sender, NavigationEventArgs e)
		{
			ChangeView(e);
		}

		private void OnToolButtonClick(object sender, RoutedEventArgs e)
		{
			var toolBox = Container.Resolve<ToolBox>();
			// Width and Height span all used screens, so the tool box spawns 50 pixels above the
			// bottom, centered on the combined area. It cannot be scaled and opens only once.
			this.AddScatteredItem(toolBox, this.PointToScreen(
				new System.Windows.Point(Width / 2, Height - 50)), false, false, null, true);
		}

		/// <summary>
		/// Enables / disables the gui during a long job.
		/// </summary>
		private class RunTaskWithLoadingBar : IDisposable, IDataImportMonitor
		{
			private readonly AppScreen _parent;

			internal RunTaskWithLoadingBar(AppScreen parent, Action<IDisposable, IDataImportMonitor> action)
			{
				this._parent = parent;
				// The loading screen is shown before the task starts.
				this._parent.DisableGui(true);

				action(this, this);
			}

			void IDisposable.Dispose()
			{
				this._parent.EnableGui();
			}

			public void StartSubProgress(string identifier)
			{
				this._parent.PleaseWait.StartSubProgress(identifier);
			}

			public void ReportProgress(string identifier, byte current)
			{
				this._parent.PleaseWait.ReportProgress(identifier, current);
			}

			public void ReportProgress(string identifier, int current, int max)
			{
			}


			public void EndSubProgress(string identifier, Exception e)
			{
				this._parent.PleaseWait.EndSubProgress(identifier, e);
				// The loading bar ends once nothing is left to load or when any sub-progress
				// reports an error. Dispose may also be called by the task itself; EnableGui can
				// safely run again.
				if (this._parent.PleaseWait.ItemsToLoad.Count == 0 || e != null)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		#endregion
	}
}
