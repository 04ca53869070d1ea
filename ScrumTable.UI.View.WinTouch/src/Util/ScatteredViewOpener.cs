using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using ScrumTable.UI.View.Adorners;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.CustomControl;
using ScrumTable.UI.View.WinTouch.UserControls;
using ScrumTable.UI.View.WinTouch.UserControls.Tool;
using ScrumTable.Common;
using Application = System.Windows.Application;
using ScrumTable.Config;

namespace ScrumTable.UI.View.WinTouch.Util
{
	/// <summary>
	/// Helps to add controls to scattered viewer and manipulate title bar and button to close
	/// </summary>
	public class ScatteredViewOpener
	{
		/// <summary>
		/// width of the joint containing title bar and button to close
		/// </summary>
		private const int BorderWidth = 30;

		private readonly ScrumUserControl _childControl;
		private Point _pointOnScreen;
		private readonly bool _hasBorder;
		private readonly bool _canScale;
		private readonly string _title;
		private readonly bool _isSingleItem;
		private readonly ScatterView _scatterView;
		private readonly AppScreen _appScreen;
		private readonly bool _centerOnMousePoint;
		private readonly Binding _borderBinding;
		private readonly string _bottomText;

		private ScatterViewItem _item;
		private SurfaceButton _button;
		private Grid _grid;
		
		public ScatterViewItem Item { get { return _item; } }

		private readonly ClickUtil _click = new ClickUtil(2);
		private readonly ClickUtil _clickTouch = new ClickUtil(2);
		private double _oldWidth; //initial widht of window - useful for switch it back
		private double _oldHeight;//initial width of window - useful for switch it back
		private double _oldOrientation;//initial orientation of window - useful for switch it back
		private Point? _oldCenter;//initial center of window - useful for switch it back
		/// <summary>
		/// One-element arrays hold the adorner layer and adorner; both stay null when no resize
		/// adorner is created.
		/// </summary>
		private readonly AdornerLayer[] _adornerLayer = new AdornerLayer[1];
		private readonly ResizingAdorner[] _adorner = new ResizingAdorner[1];

		/// <summary>
		/// Constructs an instant of ScatteredViewOpener
		/// </summary>
		/// <param name="childControl">child screenGridControl that will be inserted to ScatteredViewItemDetails</param>
		/// <param name="pointOnScreen">point on the screenGridControl for adding object (center is sometimes useful)</param>
		/// <param name="hasBorder">describes whether parent control should has border or not</param>
		/// <param name="canScale">describes whether parent control should adjust to child (if child has bigger size window size will increase)</param>
		/// <param name="title">title that is on the window ( title is on the top of the window)</param>
		/// <param name="isSingleItem">says whether we want only one item from this type that we want to open in scattered view</param>
		/// <param name="view">scattered view that window is opend in</param>
		/// <param name="centerOnMousePoint">indication whether we center the window on the point that mouse has (true), or the window has the top left corner on the point (false)</param>
		/// <param name="borderBinding">gives possibility to bind color on the border of the window</param>
		/// <param name="bottomText">text that is on the bottom of the window</param>
		/// <param name="appScreen">indicates which screen is window opened on (it may be bigger than Application Mainwindow)</param>
		public ScatteredViewOpener(ScrumUserControl childControl, Point pointOnScreen, bool hasBorder, bool canScale, string title, bool isSingleItem, ScatterView view, AppScreen appScreen, bool centerOnMousePoint = false, Binding borderBinding = null, string bottomText = null)
		{
			PreCondition.AssertNotNull(childControl, "childControl");

			_childControl = childControl;
			_pointOnScreen = pointOnScreen;
			_hasBorder = hasBorder;
			_canScale = canScale;
			_appScreen = appScreen;
			_centerOnMousePoint = centerOnMousePoint;
			_borderBinding = borderBinding;
			_bottomText = bottomText;
			_scatterView = view;
			_title = title;
			_isSingleItem = isSingleItem;
			
			// SetObjSize runs before the duplicate check because an already open item is moved to
			// the computed _pointOnScreen.
			SetObjSize();

			// Order matters: the item must exist before events and border are set up, border
			// expansion must run before the item is added to the view, and the adorner layer is
			// only found once the item is in the visual tree.
			if (!IsObjAlreadyOpenAndNotAllowedToOpenAgain())
			{
				InitScatteredViewItem();
				InitEvents();
				InitBorder();
				_scatterView.Items.Add(_item);
				InitResizeUtil();
				SelectCurrentAddedItem();
			}
			else
			{
				// The opener is not used when an instance already exists, so the new child is
				// disposed here; _item stays null in that case.
				childControl.Dispose();
			}
		}

		/// <summary>
		/// Sets desired position and orientation on itemDetails object. It must be rotated because object displaystream (picture under screengridcontrol is already rotated)
		/// </summary>
		/// <param name="parentItem">ScatterViewItem control that will be window title and border</param>
		/// <param name="controlOnScatterItem">control(child) that will be inside the window</param>
		/// <param name="relativeTo">control that inv is on relativly</param>
		/// <param name="positionOnTheControl">position on the relativeTo control that we want to move control on</param>
		/// <param name="isMainWindowRotated">Indicator whether window is rotated, or client screen - than opening - is rotated (In this case parameters above will be rotated)</param>
		public static void SetsRotatedPositionOnScatterItem(ScatterViewItem parentItem, Control controlOnScatterItem, FrameworkElement relativeTo, Point positionOnTheControl, bool isMainWindowRotated)
		{
			var screenCenterPoint = relativeTo.PointToScreen(positionOnTheControl);
			screenCenterPoint = Application.Current.MainWindow.PointFromScreen(screenCenterPoint);

			controlOnScatterItem.HorizontalAlignment = HorizontalAlignment.Left;
			controlOnScatterItem.VerticalAlignment = VerticalAlignment.Top;
			controlOnScatterItem.Margin = new Thickness(0, 0, 0, 0);
			controlOnScatterItem.HorizontalContentAlignment = HorizontalAlignment.Center;
			controlOnScatterItem.VerticalContentAlignment = VerticalAlignment.Center;

			var group = new TransformGroup();
			// A null parent item means no rotation.
			var rt = new RotateTransform(parentItem == null ? 0 : parentItem.Orientation)
			{
				CenterX = screenCenterPoint.X,
				CenterY = screenCenterPoint.Y
			};

			if (isMainWindowRotated)
			{
				// When the main window is rotated the point is mirrored around the window center
				// and the rotation is applied around the origin before the translation; otherwise
				// translation comes first and rotation is around the point itself.
				double newY = Application.Current.MainWindow.Height - screenCenterPoint.Y;
				double newX = Application.Current.MainWindow.Width - screenCenterPoint.X;
				rt.CenterX = 0;
				rt.CenterY = 0;
				group.Children.Add(rt);
				group.Children.Add(new TranslateTransform(newX, newY));
				// set width a height also but rotation state continues
			}
			else
			{
				group.Children.Add(new TranslateTransform(screenCenterPoint.X, screenCenterPoint.Y));
				group.Children.Add(rt);
			}
			controlOnScatterItem.RenderTransform = group;
		}

		/// <summary>
		/// removes visual element - scatterview item from view also removes resize adorner on this object, calls dispose on child control
		/// </summary>
		private void RemoveScatteredItemFromView()
		{
			_appScreen.RemoveScattertItem(_item);
			_childControl.Dispose();
			// The adorner only exists when resizing was enabled in InitResizeUtil.
			if (_adornerLayer[0] != null && _adorner[0] != null)
			{
				_adornerLayer[0].Remove(_adorner[0]);
			}
		}

		/// <summary>
		/// Set whole scatterview size and point on the position as it because point in mode with rotated images (image under screengridcontrol is already rotated, and this scatterview object is placed on the image)
		/// </summary>
		private void SetObjSize()
		{
			if (_canScale)
			{
				// Measuring with unbounded size gives the child's natural size, used only where
				// Width or Height was left as NaN.
				_childControl.Measure(new Size(double.MaxValue, double.MaxValue));
				_childControl.Width = double.IsNaN(_childControl.Width) ? _childControl.DesiredSize.Width : _childControl.Width;
				_childControl.Height = double.IsNaN(_childControl.Height) ? _childControl.DesiredSize.Height : _childControl.Height;
			}

			// Converts the screen point into ScatterView coordinates before any centering or
			// clamping.
			_pointOnScreen = _scatterView.PointFromScreen(_pointOnScreen);
			//selected point will be the center of the window
			if (_centerOnMousePoint && !double.IsNaN(_childControl.Width) && !double.IsNaN(_childControl.Height))
			{
				// The 7 pixels per axis offset the frame's shadow when a border is drawn.
				_pointOnScreen = new Point(_pointOnScreen.X + _childControl.Width / 2 + (_hasBorder ? 7 : 0),
						_pointOnScreen.Y + _childControl.Height / 2 + (_hasBorder ? 7 : 0));
			}

			_pointOnScreen = GetScatteredItemPosition(_pointOnScreen, _childControl);

		}

		/// <summary>
		/// Gets the correct position (correct position means that object is in the app screen) - because scatteredItem doesn't work good if itemloacted outside app screen borders
		/// </summary>
		private Point GetScatteredItemPosition(Point center, FrameworkElement obj)
		{
			// I have to change points because this is mode with rotated images (image is rotated and object is added on this rotated image)
			if (_appScreen.IsRotated)
			{
				// In rotated mode the point is mirrored around the app screen center, e.g. on a
				// 1000x800 screen (100, 50) becomes (900, 750).
				center.X = _appScreen.ActualWidth - center.X;
				center.Y = _appScreen.ActualHeight - center.Y;
			}

			double width = Application.Current.MainWindow.Width;
			double height = Application.Current.MainWindow.Height;

			//To rotation has been made:	
			center.X = Math.Max(0, center.X - (obj.Width / 2)) == 0 ? 10 + obj.Width / 2 : center.X;
			// Math.Min(...) == width is true exactly when the right edge reaches or passes the
			// window width.
			center.X = Math.Min(width, center.X + (obj.Width / 2)) == width ? width - obj.Width / 2 - 10 : center.X;
			center.Y = Math.Max(0, center.Y - (obj.Height / 2)) == 0 ? 10 + obj.Height / 2 : center.Y;
			center.Y = Math.Min(height, center.Y + (obj.Height / 2)) == height ? height - obj.Height / 2 - 10 : center.Y;
			return center;
		}

		/// <summary>
		/// Checks whether the for tis object we already open is ScatteredView. If it's true - choose this item and move it to wanted position.
		/// </summary>
		/// <returns>Indication whether it's already open</returns>
		private bool IsObjAlreadyOpenAndNotAllowedToOpenAgain()
		{
			var alreadyHas = false;
			if (_isSingleItem)
			{
				foreach (ScatterViewItem item in _scatterView.Items)
				{
					// Every item in the view is expected to hold a Grid whose first child is the
					// tool control, as built in InitScatteredViewItem; other content would throw
					// here.
					var itemControl = ((Grid)item.Content).Children[0];
					// Matching is by exact runtime type, so subclasses count as different tools.
					if (itemControl.GetType() == _childControl.GetType()) // if we already have ScheduleView - dont open another
					{
						alreadyHas = true;
						item.Center = _pointOnScreen;
						item.IsContainerActive = true;
					}
				}
			}
			return alreadyHas;
		}

		/// <summary>
		/// Disable active container on previous added item and set active container scatteredViewItem that was jusrt added
		/// Active container means that its on the top of the scatteredView
		/// </summary>
		private void SelectCurrentAddedItem()
		{
			foreach (ScatterViewItem item in _scatterView.Items)
			{
				// Deactivating all items first leaves the new item as the only active one, which
				// puts it on top.
				item.IsContainerActive = false;
			}
			_item.IsContainerActive = true;
		}
        
		/// <summary>
		/// Constructs scatterViewItem object and adds title, closebutton, childobject to grid
		/// </summary>
		private void InitScatteredViewItem()
		{
			// grid with titleBar, close button and childControl
			_grid = new Grid();
			// scatterview could have only scatterviewitem as children, not uscatterviewItem or any other UIElement
			_grid.Children.Add(_childControl); // actual screenGridControl - actually we will change this because of title, border and close button

			//close button
			_button = new SurfaceButton
			{
				Content = new Border
					{
						BorderThickness = new Thickness(1.2),
						BorderBrush = Brushes.Black,
						CornerRadius = new CornerRadius(3),
						Background = Brushes.White,
						Child = new Label
							{
								Background = (Brush)Application.Current.Resources["ItemClosedScatteredView"],
								Width = 20,
								Height = 20,
								VerticalAlignment = VerticalAlignment.Center,
								VerticalContentAlignment = VerticalAlignment.Center,
								Padding = new Thickness(0),
								Margin = new Thickness(0),
							},
						VerticalAlignment = VerticalAlignment.Stretch,
						HorizontalAlignment = HorizontalAlignment.Stretch,
						Margin = _hasBorder ?
							new Thickness(10, 8, 8, 6) :
							new Thickness(14, 4, 4, 10), // it has to be so much pixels away from border, because window has also shadow (border around title)
					},
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				VerticalContentAlignment = VerticalAlignment.Stretch,
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				Width = 60,
				Height = 30,
				MinHeight = 30,
				MinWidth = 60,
				Background = Brushes.Transparent
			};
			_grid.Children.Add(_button);

			// The button is added after the child so it is drawn above it in the grid.
			_item = new WithoutTouchHandlerScatterItem()
			{
				CanScale = _canScale,
				Background = Brushes.Transparent,
				Content = _grid, // grid has actual object, title and button
			};

			InitSize();
		}

		/// <summary>
		/// Sets size of scatterview item - it sets min and max size too.
		/// </summary>
		private void InitSize()
		{
			// Set objectvalues in scatter
			_item.Orientation = 0; // always needs to be init when CenterOfmass is setted
			_item.Center = _pointOnScreen;
			// Width and Height may still be NaN when the child set none and _canScale is false.
			_item.Width = _childControl.Width;

			// size only if is set
			_item.Height = _childControl.Height;
			_item.MaxHeight = double.IsNaN(_childControl.MaxHeight) ? double.NaN : _childControl.MaxHeight;
			_item.MaxWidth = double.IsNaN(_childControl.MaxWidth) ? double.NaN : _childControl.MaxWidth;
			// needs to be after size, otherwise min value is higher than actual
			_item.MinWidth = double.IsNaN(_childControl.Width) ? 0 : _childControl.Width;
			_item.MinHeight = double.IsNaN(_childControl.Height) ? 0 : _childControl.Height;
		}

		/// <summary>
		/// Expands the size of the view - since there are parts additionaly - closeButton and title that are also in the view
		/// </summary>
		private void ExpandSize(FrameworkElement frameworkitem)
		{
			// Adds BorderWidth on each side, e.g. a 400x300 child gives a 460x360 item. Max values
			// that are NaN or infinity stay that way.
			frameworkitem.Width += 2 * BorderWidth; // two times border width because acually there is one border on the left, and the second one is on the right side
			frameworkitem.Height += 2 * BorderWidth;
			frameworkitem.MinHeight += 2 * BorderWidth;
			frameworkitem.MinWidth += 2 * BorderWidth;
			frameworkitem.MaxHeight += 2 * BorderWidth;
			frameworkitem.MaxWidth += 2 * BorderWidth;
		}

		/// <summary>
		/// Initializes the events that are on the scatteredView item
		/// </summary>
		private void InitEvents()
		{
			// remove when button is pressed
			this._button.Click += ((a, b) =>
			{
				RemoveScatteredItemFromView();
			});
		
			// Sets minheight and minwidth after adding - if content of child is changed minheight and minwidth will be changed too
			this._item.Loaded += ((a, b) =>
			{
				// Once laid out, the real size including the frame becomes the minimum, replacing
				// the value from InitSize.
				_item.MinHeight = _item.ActualHeight;
				_item.MinWidth = _item.ActualWidth;
			});
			
			// removes window when escape key is pressed
			// escape key only works if the item has focus - if item is active (?)
			_item.PreviewKeyDown += (LeaveByEsc);

			// Touch and mouse share one handler; the device type is told apart inside it.
			_item.PreviewTouchDown += InputDown;
			_item.PreviewMouseDown += InputDown;
			
			// resize scatterview
			_item.SizeChanged += ResizeObj;
		}

		/// <summary>
		/// Checks whether title is doubleclicked. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args">event arguments</param>
		private void InputDown(object sender, InputEventArgs args)
		{
			var border = args.OriginalSource as Border;
		
			// Only a Border whose top thickness equals BorderWidth counts as the window frame; the
			// close button and other inner borders have different thickness, so taps on them never
			// toggle maximize.
			if (border != null && border.BorderThickness.Top == BorderWidth) // we must used original source, because we are overridding border button
			{
				// in case border is only one pixel large, it's quick clickhandler and doesn't work doubleclick when thickness is only one pixel
				if ((int)(((Border)args.OriginalSource).BorderThickness.Bottom) == BorderWidth && (args is TouchEventArgs) ? 
					this._clickTouch.IsClickInTimeAndPlace(args.Device.GetPosition(Application.Current.MainWindow)) : //doubletouch
					this._click.IsClickInTimeAndPlace(args.Device.GetPosition(Application.Current.MainWindow))) // check whether is doubleclick
				{
					var grid = _appScreen.GetScreenGridForPoint(_item.ActualCenter);
					double width = grid == null ? Application.Current.MainWindow.Width : grid.Width;
					double height = grid == null ? Application.Current.MainWindow.Height : grid.Height;

					// Width equal to the target screen width (within 0.01) is taken as
					// "maximized", so the second double-tap restores; any other width maximizes.
					if (Math.Abs(_item.Width - width) > 0.01)
					{
						// Without a screen grid the window fills the main window, e.g. 1920x1080
						// gives center (960, 540); with a grid the center is shifted by the grid's
						// ScreenOffSet.
						var newCenter = grid == null ? new Point(width / 2, height / 2) : new Point(grid.ScreenOffSet.X + width / 2, grid.ScreenOffSet.Y + height / 2);
						// Saved state is overwritten on every maximize, so restore always returns
						// to the layout just before the latest maximize.
						_oldCenter = _item.Center;
						_oldHeight = _item.Height;
						_oldOrientation = _item.Orientation;
						_oldWidth = _item.Width;
						_item.Width = width;
						_item.Height = height;
						_item.Center = newCenter;
						// Orientation is reset so the maximized window lines up with the screen
						// edges instead of keeping its rotation.
						_item.Orientation = 0;
						args.Handled = true;
					}
					else // if width is at defaut, set values to the old
					{
						// Before any maximize there is nothing saved, so the tap is left unhandled
						// and the size stays as is.
						if (_oldCenter != null)
						{
							_item.Center = _oldCenter.Value;
							_item.Height = _oldHeight;
							_item.Orientation = _oldOrientation;
							_item.Width = _oldWidth;
							args.Handled = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when a key is pressed - if the key is escape the scatteview item will be removed from view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args">event arguments</param>
		private void LeaveByEsc(object sender, KeyEventArgs args)
		{
			if (args.Key == Key.Escape)
			{
				RemoveScatteredItemFromView();
			}
		}

		/// <summary>
		///  Adjust child size depending on parent width and height
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="b">event arguments</param>
		private void ResizeObj(object sender, SizeChangedEventArgs b)
		{
			if (!_canScale)
			{
				// Without scaling, the item is snapped back to child size plus border, so user
				// resizes are undone.
				_childControl.Measure(new Size(double.MaxValue, double.MaxValue));
				_item.Width = _item.BorderThickness.Left + _item.BorderThickness.Right + (double.IsNaN(_childControl.Width) ? _childControl.DesiredSize.Width : _childControl.Width);
				_item.Height = _item.BorderThickness.Top + _item.BorderThickness.Bottom + (double.IsNaN(_childControl.Height) ? _childControl.DesiredSize.Height : _childControl.Height);
				_childControl.Width = _item.Width - _item.BorderThickness.Left - _item.BorderThickness.Right;
				_childControl.Height = _item.Height - _item.BorderThickness.Top - _item.BorderThickness.Bottom;
			}
			else
			{
				// With scaling the child fills the item minus border and padding, clamped at 0 so
				// it never goes negative.
				_childControl.Width = Math.Max(0,
					b.NewSize.Width - (_item.BorderThickness.Left + _item.BorderThickness.Right + _item.Padding.Left + _item.Padding.Right));
				_childControl.Height = Math.Max(0,
					b.NewSize.Height - (_item.BorderThickness.Top + _item.BorderThickness.Bottom + _item.Padding.Top + _item.Padding.Bottom));
			}
		}

		/// <summary>
		/// initializes the border of the object with title and bottom text depending on what _borderBinding is (if _borderBinding is null color of the border will be just background
		/// color - otherwise border color will be determined by the binding
		/// </summary>
		private void InitBorder()
		{
			if (_hasBorder)
			{
				if (_borderBinding == null)
				{
                    _item.BorderBrush = Application.Current.Resources["BorderBrushScatteredItems"] as Brush;
				}
				else
				{
					_item.SetBinding(Control.BorderBrushProperty, _borderBinding);
				}
				// BorderWidth is also the value InputDown uses to recognise a tap on the frame, so
				// both must stay equal.
				_item.BorderThickness = new Thickness(BorderWidth);
				// Negative margins move the button out of the grid into the top right corner of
				// the frame.
				_button.Margin = new Thickness(0, -BorderWidth, -BorderWidth, 0); // puts button on the top and the right side of the control
				ExpandSize(_item);
				// title bar
				if (!string.IsNullOrEmpty(_title))
				{
					var title = new Label
					{
						FontWeight = FontWeights.Bold,
						Content = _title,
						HorizontalAlignment = HorizontalAlignment.Center, // center title,
						VerticalAlignment = VerticalAlignment.Top,
						Margin = new Thickness(0, -BorderWidth, 0, 0),
						IsHitTestVisible = false // because item will be located on the same place above the current title and only one will recognized input

					};
					_grid.Children.Add(title);
				}

				if (!string.IsNullOrEmpty(_bottomText))
				{
					// text on the bottom
					var totalTimeLabel = new Label
					{
						
						FontWeight = FontWeights.Bold,
						Content = _bottomText,
						HorizontalAlignment = HorizontalAlignment.Center, 
						VerticalAlignment = VerticalAlignment.Bottom,
						Margin = new Thickness(0, 70, 0, -BorderWidth)
					};
					_grid.Children.Add(totalTimeLabel);
				}
			}
		}

		/// <summary>
		/// Initializes the resize Adorner on the scteredViewObject
		/// </summary>
		private void InitResizeUtil()
		{
			// The adorner is only added when the config allows it and the window can scale, since
			// non-scaling windows undo size changes in ResizeObj.
			if (_appScreen.ConfigManager.Config.ShowResizeButton && _canScale)
			{
				_adornerLayer[0] = AdornerLayer.GetAdornerLayer(_item);
				_adorner[0] = new ResizingAdorner(_item);
				_adornerLayer[0].Add(_adorner[0]);
			}
		}
	}
}
