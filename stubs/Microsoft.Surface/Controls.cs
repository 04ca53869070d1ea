// Stand-in for the Microsoft Surface SDK controls (no package serves the SDK): each control is the
// nearest plain WPF control, so the touch-table view compiles and runs with mouse and touch on Windows.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation")]

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceButton : Button { }

    public class SurfaceCheckBox : CheckBox { }

    public class SurfaceRadioButton : RadioButton { }

    public class SurfaceTextBox : TextBox { }

    public class SurfaceListBox : ListBox { }

    public class SurfaceListBoxItem : ListBoxItem { }

    public class SurfaceComboBox : ComboBox { }

    public class SurfaceScrollViewer : ScrollViewer { }

    /// <summary>Hosts a WPF PasswordBox, which is sealed and so cannot be derived from.</summary>
    public class SurfacePasswordBox : ContentControl
    {
        private readonly PasswordBox _box = new PasswordBox();

        public SurfacePasswordBox() { Content = _box; }

        public string Password
        {
            get { return _box.Password; }
            set { _box.Password = value; }
        }
    }

    /// <summary>A panel of items that each stand at a center point, turned by an orientation.</summary>
    public class ScatterView : ItemsControl
    {
        public ScatterView()
        {
            // Items lie on a plain Canvas and are placed only through Center and Orientation;
            // unlike the Surface ScatterView, this stub gives no touch moving, turning or
            // resizing.
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
        }

        protected override DependencyObject GetContainerForItemOverride() { return new ScatterViewItem(); }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ScatterViewItem; }
    }

    public delegate void ContainerManipulationDeltaEventHandler(object sender, ContainerManipulationDeltaEventArgs e);

    public class ContainerManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ContainerManipulationDeltaEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    /// <summary>An item of a ScatterView: placed with its center at Center and turned by Orientation degrees.</summary>
    public class ScatterViewItem : ContentControl
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(ScatterViewItem), new PropertyMetadata(new Point(), OnPlacementChanged));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(double), typeof(ScatterViewItem), new PropertyMetadata(0.0, OnPlacementChanged));
        public static readonly DependencyProperty IsContainerActiveProperty = DependencyProperty.Register("IsContainerActive", typeof(bool), typeof(ScatterViewItem));
        public static readonly RoutedEvent ContainerManipulationDeltaEvent = EventManager.RegisterRoutedEvent("ContainerManipulationDelta", RoutingStrategy.Bubble, typeof(ContainerManipulationDeltaEventHandler), typeof(ScatterViewItem));

        public ScatterViewItem()
        {
            // The stub stores these flags but never reads them; in the Surface SDK they allow
            // moving, turning and scaling by touch.
            CanMove = CanRotate = CanScale = true;
            SizeChanged += (sender, e) => Place();
        }

        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public double Orientation
        {
            get { return (double)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool IsContainerActive
        {
            get { return (bool)GetValue(IsContainerActiveProperty); }
            set { SetValue(IsContainerActiveProperty, value); }
        }

        /// <summary>Where the item's center stands now.</summary>
        public Point ActualCenter
        {
            // Simply returns Center, because without manipulation the two never differ in this
            // stub.
            get { return Center; }
        }

        public bool CanMove { get; set; }

        public bool CanRotate { get; set; }

        public bool CanScale { get; set; }

        public event ContainerManipulationDeltaEventHandler ContainerManipulationDelta
        {
            add { AddHandler(ContainerManipulationDeltaEvent, value); }
            remove { RemoveHandler(ContainerManipulationDeltaEvent, value); }
        }

        /// <summary>
        /// This stub raises ContainerManipulationDelta whenever Center or Orientation is set, by
        /// code or by binding, not only while a user moves the item.
        /// </summary>
        private static void OnPlacementChanged(DependencyObject item, DependencyPropertyChangedEventArgs e)
        {
            ((ScatterViewItem)item).Place();
            ((ScatterViewItem)item).RaiseEvent(new ContainerManipulationDeltaEventArgs(ContainerManipulationDeltaEvent, item));
        }

        private void Place()
        {
            double width = double.IsNaN(ActualWidth) ? 0 : ActualWidth, height = double.IsNaN(ActualHeight) ? 0 : ActualHeight;
            Canvas.SetLeft(this, Center.X - width / 2);
            Canvas.SetTop(this, Center.Y - height / 2);
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = new RotateTransform(Orientation);
        }
    }

    public enum ElementMenuActivationMode { HostInteraction, AlwaysActive, AutomaticallyShown }

    /// <summary>A menu of items that opens around its host.</summary>
    public class ElementMenu : ItemsControl
    {
        public static readonly RoutedEvent SubmenuClosedEvent = EventManager.RegisterRoutedEvent("SubmenuClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ElementMenu));

        public ElementMenuActivationMode ActivationMode { get; set; }

        public bool IsSubmenuOpen { get; set; }

        /// <summary>
        /// Nothing in this stub raises SubmenuClosed, and IsSubmenuOpen and ActivationMode are only
        /// stored values that open and close nothing.
        /// </summary>
        public event RoutedEventHandler SubmenuClosed
        {
            add { AddHandler(SubmenuClosedEvent, value); }
            remove { RemoveHandler(SubmenuClosedEvent, value); }
        }

        protected override DependencyObject GetContainerForItemOverride() { return new ElementMenuItem(); }
    }

    public class ElementMenuItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ClickEvent = ButtonBase.ClickEvent.AddOwner(typeof(ElementMenuItem));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
