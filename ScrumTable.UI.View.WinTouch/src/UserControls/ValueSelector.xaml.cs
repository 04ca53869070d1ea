/*
 * Shows one field of a scrum item and, when pressed, pops up an element menu of that field's
 * suggested values so the user can pick a new one. The DomainMeta and SelectedItem dependency
 * properties share one change callback, which binds the label to the item's indexer for the field
 * name once both are set. A press creates the nested ElementMenu subclass, places it on the main
 * AppScreen next to the selector, and replays the press on the menu once it has loaded. Choosing a
 * value writes it back through the same indexer. The menu removes itself when its submenu closes
 * or its host ScatterViewItem moves, resizes or unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;
using ContentControl = System.Windows.Controls.ContentControl;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    public partial class ValueSelector : UserControl
    {
        /// <summary>
        /// Both properties use OnPropertySet, so the label binding is rebuilt whenever either one
        /// changes, in whichever order they are assigned.
        /// </summary>
        public static readonly DependencyProperty DomainMetaProperty = DependencyProperty.Register("DomainMeta",
            typeof (IDomainMeta),
            typeof (ValueSelector), new UIPropertyMetadata(null, OnPropertySet));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem",
            typeof (IScrumItemViewModel<DomainBase>),
            typeof (ValueSelector), new UIPropertyMetadata(null, OnPropertySet));

        public IDomainMeta DomainMeta
        {
            get { return (IDomainMeta) GetValue(DomainMetaProperty); }
            set { SetValue(DomainMetaProperty, value); }
        }

        public IScrumItemViewModel<DomainBase> SelectedItem
        {
            get { return (IScrumItemViewModel<DomainBase>) GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ValueSelector()
        {
            InitializeComponent();
            ClipToBounds = false;
        }

        /// <summary>
        /// Binds only when both values are non-null. For example, a DomainMeta.Name of "State"
        /// gives the path "[State]", so the label shows SelectedItem["State"]. Setting either
        /// property to null leaves the earlier binding in place.
        /// </summary>
        private static void OnPropertySet(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = (ValueSelector) sender;

            if (ctrl.DomainMeta != null && ctrl.SelectedItem != null)
            {
                var b = new System.Windows.Data.Binding
                {
                    Source = ctrl.SelectedItem,
                    Path = new PropertyPath("[" + ctrl.DomainMeta.Name + "]")
                };
                ctrl.label.SetBinding(ContentControl.ContentProperty, b);
            }
        }

        /// <summary>
        /// ElementMenu added as its own item on the AppScreen rather than inside the selector. It
        /// keeps the host ScatterViewItem so it can react to the host moving, and keeps the
        /// selector so it can write the chosen value.
        /// </summary>
        private class ElementMenuAsScatterItem : ElementMenu
        {
            private readonly ScatterViewItem _parent;
            private readonly ValueSelector _selector;

            /// <summary>
            /// Each generated container gets the click handler, so choices made in generated items
            /// go through OnElementMenuItemClick.
            /// </summary>
            protected override DependencyObject GetContainerForItemOverride()
            {
                var item = new ElementMenuItem();
                item.Click += OnElementMenuItemClick;
                return item;
            }

            private ElementMenuAsScatterItem(ScatterViewItem parent, ValueSelector selector)
            {
                _parent = parent;
                _selector = selector;
                SubmenuClosed += OnSubmenuClosed;
                // parent is null when the selector has no ScatterViewItem ancestor; in that case
                // the menu does not react to host movement.
                if (_parent != null)
                {
                    // Each of these host events leaves the menu's placement stale, so each one
                    // triggers removal.
                    _parent.Unloaded += OnParentMove;
                    _parent.ManipulationStarted += OnParentMove;
                    _parent.ManipulationStarting += OnParentMove;
                    _parent.ContainerManipulationDelta += OnParentMove;
                    _parent.SizeChanged += OnParentMove;
                }
            }

            internal static FrameworkElement AddNewElement(ValueSelector selector, FrameworkElement relativeTo)
            {
                // May be null; the constructor handles a null parent, and the value is passed
                // unchanged to the positioning call below.
                var parent = ViewElementUtils.FindVisualParent<ScatterViewItem>(selector);

                var elementMenu = new ElementMenuAsScatterItem(parent, selector)
                {
                    ActivationMode = ElementMenuActivationMode.AutomaticallyShown,
                };
                elementMenu.ItemTemplate = selector.Resources["Hierarchical"] as HierarchicalDataTemplate;

                var converter = new ConverterAllowedValuesToElementMenuItemsBack();
                // Only the "State" field gets a FilterAction: the converter is given
                // SelectedItem.CanChangeStateTo.
                if (selector.DomainMeta.Name == "State")
                {
                    converter.FilterAction = selector.SelectedItem.CanChangeStateTo;
                }

                // ItemsSource follows selector.DomainMeta.SuggestedValues one way and runs the
                // values through the converter to produce menu items.
                BindingUtil.BindSourcePath(elementMenu, ItemsControl.ItemsSourceProperty,
                                           "DomainMeta.SuggestedValues", selector, converter,
                                           null, BindingMode.OneWay);

                // The offset on each axis is half of relativeTo's size minus 52; for example, a
                // 200x100 target gives (48, -2). The main window's IsRotated flag is passed so the
                // placement follows the screen orientation.
                ScatteredViewOpener.SetsRotatedPositionOnScatterItem(parent, elementMenu,
                                                                     relativeTo,
                                                                     new Point(
                                                                         relativeTo.ActualWidth/2 - 40 - 12,
                                                                         relativeTo.ActualHeight/2 - 40 - 12),
                                                                     ((AppScreen) Application.Current.MainWindow).
                                                                         IsRotated);
                ((AppScreen) Application.Current.MainWindow).AddItem(elementMenu, false);
                return elementMenu;
            }

            /// <summary>
            /// Takes the menu off the window and unsubscribes all five host handlers. After that,
            /// the host no longer holds a reference to this menu or calls into it.
            /// </summary>
            private void RemoveElement()
            {
                ((AppScreen) Application.Current.MainWindow).RemoveItem(this);
                if (_parent != null)
                {
                    _parent.Unloaded -= OnParentMove;
                    _parent.ManipulationStarted -= OnParentMove;
                    _parent.ManipulationStarting -= OnParentMove;
                    _parent.ContainerManipulationDelta -= OnParentMove;
                    _parent.SizeChanged -= OnParentMove;
                }
            }

            private void OnElementMenuItemClick(object sender, RoutedEventArgs e)
            {
                object d;
                // The header comes from the originating item when that item is an ElementMenuItem;
                // otherwise it comes from the item the handler is attached to.
                if (e.OriginalSource is ElementMenuItem)
                {
                    d = ((ElementMenuItem) e.OriginalSource).Header;
                }
                else
                {
                    d = ((ElementMenuItem) sender).Header;
                }
                if (d is ElementMenuHierarchical)
                {
                    var hierarchical = (ElementMenuHierarchical) d;
                    // Only leaf entries (Element.Count == 0) assign hierarchical.Value; entries
                    // that have children do not change the item.
                    if (hierarchical.Element.Count == 0)
                    {
                        _selector.SelectedItem[_selector.DomainMeta.Name] = hierarchical.Value;
                    }
                }
                else
                {
                    // Any header that is not hierarchical is written directly as the new field
                    // value.
                    _selector.SelectedItem[_selector.DomainMeta.Name] = d;
                }
            }

            private void OnSubmenuClosed(object sender, RoutedEventArgs e)
            {
                // Removal happens only once IsSubmenuOpen is false, even though SubmenuClosed may
                // fire earlier.
                if (!IsSubmenuOpen)
                {
                    RemoveElement();
                }
            }

            private void OnParentMove(object sender, System.EventArgs e)
            {
                RemoveElement();
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Selector is passed as relativeTo for positioning. When the menu loads, it receives a
            // synthetic left-button MouseDown whose Source is this control.
            var newElement = ElementMenuAsScatterItem.AddNewElement(this, Selector);
            newElement.Loaded +=
                (senderLoaded, b) =>
                ((FrameworkElement) senderLoaded).RaiseEvent(
                    new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                        {
                            RoutedEvent = Mouse.MouseDownEvent,
                            Source = this
                        });

            // Marking the event handled stops the press from routing further after the menu has
            // been created.
            e.Handled = true;
        }

        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            // Works like OnMouseDown, but the replayed event is a TouchDown that reuses the
            // original touch device and timestamp.
            var newElement = ElementMenuAsScatterItem.AddNewElement(this, Selector);
            newElement.Loaded +=
                (senderLoaded, b) =>
                ((FrameworkElement) senderLoaded).RaiseEvent(
                    new TouchEventArgs(e.TouchDevice, e.Timestamp)
                        {
                            RoutedEvent = TouchDownEvent,
                            Source = this
                        });

            e.Handled = true;
        }
    }
}
