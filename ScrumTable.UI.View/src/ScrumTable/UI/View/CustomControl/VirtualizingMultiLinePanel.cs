using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ScrumTable.UI.View.CustomControl
{


    /// <summary>
    /// Panel to arrange items in a multi line (vertical or horizontal) pattern.
    /// </summary>
    public class VirtualizingMultiLinePanel : VirtualizingPanel
    {
        /// <summary>
        /// The dependency property for the <see cref="IsVirtualizing"/> property.
        /// </summary>
        public static readonly DependencyProperty IsVirtualizingProperty = DependencyProperty.Register("IsVirtualizing", typeof(bool), typeof(VirtualizingMultiLinePanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The dependency property for the <see cref="Orientation"/> property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VirtualizingMultiLinePanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnOrientationChanged), IsValidOrientation);

        /// <summary>
        /// The dependency property for the <see cref="Rows"/> property.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(VirtualizingMultiLinePanel), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnRowsChanged), IsValidRows);

        /// <summary>
        /// The dependency property for the <see cref="VirtualizingBufferColumns"/> property.
        /// </summary>
        public static readonly DependencyProperty VirtualizingBufferColumnsProperty = DependencyProperty.Register("VirtualizingBufferColumns", typeof(int), typeof(VirtualizingMultiLinePanel), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Gets or sets the size of all children while performing layout.
        /// </summary>
        private Size _childSize;

        /// <summary>
        /// Gets or sets the size of the extent.
        /// </summary>
        private Size _extentSize;

        /// <summary>
        /// Gets or sets a value indicating whether the child size is ready. Determined in measure override.
        /// </summary>
        private bool _isChildSizeReady;

        /// <summary>
        /// Gets or sets the items control that owns the panel.
        /// </summary>
        private IList _items;

        /// <summary>
        /// Gets or sets a collection storing all positions before moving items on screen.
        /// </summary>
        private IDictionary<Object, Transform> StoredTransformationBeforMove = new Dictionary<Object, Transform>();

        /// <summary>
        /// Gets or sets a value indicating whether the view is to be Measured next layout pass.
        /// </summary>
        private bool _needMeasure;

        /// <summary>
        /// A rectangle, which represents the original viewport.
        /// </summary>
        private Rect _originalViewport;

        /// <summary>
        /// A rectangle, which represents the current viewport.
        /// </summary>
        private Rect _viewport;

        /// <summary>
        /// Gets or sets the center-offset determined by comparing child with viewport width/heigth
        /// </summary>
        private double _offset;

        /// <summary>
        /// Gets or sets a value indicating whether the content is centered within the nonscrollable area.
        /// </summary>
        private bool _showContentCenter = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizingMultiLinePanel"/> class.
        /// </summary>
        public VirtualizingMultiLinePanel()
        {
            // The panel is pinned to the top-left of its slot so extra space from the parent does
            // not move it; centering is done through _offset instead.
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// Gets the size of the each child while performing layout.
        /// </summary>
       
        private Size ChildSize
        {
            get
            {
                // The size is computed lazily from the extent and cached until InvalidateChildSize
                // clears the flag. With no items it stays (0,0), and the next read tries again.
                if (!_isChildSizeReady && ItemsCount != 0)
                {
                    _isChildSizeReady = true;
                    _childSize = GetChildSize(GetChildAvailableSize(_extentSize));
                }

                return _childSize;
            }
        }

        /// <summary>
        /// Gets the amount of columns.
        /// </summary>
        private int Cols
        {
            get
            {
                // Number of lines needed to hold the items. For example, 7 items and 3 rows give
                // Ceiling(7 / 3.0) = 3 lines, and the last line holds one item.
                return (int)Math.Ceiling(ItemsCount / (double)Rows);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the panel has a logical orientation.
        /// </summary>
        protected override bool HasLogicalOrientation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the panel should virtualize.
        /// </summary>
        public bool IsVirtualizing
        {
            get { return (bool)GetValue(IsVirtualizingProperty); }
            set { SetValue(IsVirtualizingProperty, value); }
        }

        /// <summary>
        /// Gets the items collection.
        /// </summary>
        private IList Items
        {
            get
            {
                // The list is cached. OnItemsChanged resets it to null on Remove or Replace so it
                // is looked up again. When grouping, the items come from the enclosing GroupItem's
                // CollectionViewGroup. If no group is found, it stays null and the lookup is
                // retried on the next read.
                if (_items == null)
                {
                    ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);

                    // if there is no items owner, then this is being used in an Items control (like Menu)
                    // that uses the panel as to just host UIElement children only, not the items.
                    if ((itemsOwner != null) && (!itemsOwner.IsGrouping))
                    {
                        _items = itemsOwner.Items;
                    }
                    else
                    {
                        GroupItem groupItem;
                        if (WindowUtilities.TryGetVisualAncestor<GroupItem>(this, out groupItem))
                        {
                            CollectionViewGroup collectionViewGroup = groupItem.DataContext as CollectionViewGroup;
                            if (collectionViewGroup != null)
                            {
                                _items = collectionViewGroup.Items;
                            }
                        }
                    }
                }

                return _items;
            }
        }

        /// <summary>
        /// Gets the amount of items hosted by the panel.
        /// </summary>
        private int ItemsCount
        {
            get
            {
                ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
                if (itemsOwner == null)
                {
                    // Without an items owner, the panel hosts plain UIElements, so the visual
                    // children are the items.
                    return Children.Count;
                }

                return (itemsOwner.HasItems && (Items != null)) ? Items.Count : 0;
            }
        }

        /// <summary>
        /// This is a plain CLR property, not a dependency property. Changing it does not invalidate
        /// layout; it takes effect on the next UpdateChildren.
        /// </summary>
        public bool ShowContentCenter
        {
            get { return _showContentCenter; }
            set { _showContentCenter = value; }
        }

        /// <summary>
        /// Gets the orientation of the panel.
        /// </summary>
        protected override Orientation LogicalOrientation
        {
            get
            {
                return Orientation;
            }
        }

        /// <summary>
        /// Gets or sets the orientation of the panel.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of rows to display.
        /// </summary>
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of columns to buffer when virtualizing both front and back once vertical offset has changed.
        /// </summary>
        public int VirtualizingBufferColumns
        {
            get { return (int)GetValue(VirtualizingBufferColumnsProperty); }
            set { SetValue(VirtualizingBufferColumnsProperty, value); }
        }

        /// <summary>
        /// Arranges the children of the panel within the final size.
        /// </summary>
        /// <param name="finalSize">The final size.</param>
        /// <returns>The size used by this panel.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The extent is refreshed first because UpdateChildren clips the viewport against it.
            UpdateExtentSize(finalSize);

            ScrollViewer scrollViewer;
            if (!WindowUtilities.TryGetVisualAncestor<ScrollViewer>(this, out scrollViewer))
            {
                // Without a ScrollViewer the viewport is unbounded, so clipping it to the extent
                // realizes every item.
                _viewport = new Rect(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            else
            {
                Point relativeLocation = scrollViewer.TranslatePoint(new Point(0, 0), this);
                // The scroll viewer's area expressed in panel coordinates.
                _originalViewport = new Rect(relativeLocation, new Size(scrollViewer.ActualWidth, scrollViewer.ActualHeight));

                _viewport = _originalViewport;
                // _originalViewport keeps the unscrolled position so OnAncestorScrollChanged can
                // add the current offsets back onto it.
                _originalViewport.Offset(-scrollViewer.HorizontalOffset, -scrollViewer.VerticalOffset);
            }
            // Layout passes animate children to their new places; scroll updates move them
            // directly.
            UpdateChildren(scrollViewer != null ? scrollViewer.VerticalOffset : 0, true);
            return _extentSize;
        }

        /// <summary>
        /// Cleans up items that are not visible.
        /// </summary>
        /// <param name="firstVisibleIndex">Index of the first visible item.</param>
        /// <param name="lastVisibleIndex">Last visible of the last visible item.</param>
        private void CleanUpChildren(int firstVisibleIndex, int lastVisibleIndex)
        {
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
            // Walks backwards so removing a child does not shift the indexes still to be visited.
            for (int childIndex = children.Count - 1; childIndex >= 0; childIndex--)
            {
                GeneratorPosition childGeneratorPosition = new GeneratorPosition(childIndex, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPosition);

                // The container for item 0 is always kept realized, since GetChildSize measures it
                // to get the shared child size.
                if (itemIndex == 0)
                {
                    continue;
                }

                if ((itemIndex < firstVisibleIndex) || (itemIndex > lastVisibleIndex))
                {
                    // The generator and the visual children are removed at the same position so
                    // the two stay aligned.
                    generator.Remove(childGeneratorPosition, 1);
                    RemoveInternalChildRange(childIndex, 1);
                }
            }
        }

        /// <summary>
        /// Gets the size of the children within the panel.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        /// <returns>available size</returns>
        private Size GetChildAvailableSize(Size availableSize)
        {
            // For example, Vertical with a width of 900 and Rows 3 offers each child 300 wide and
            // unlimited height. Horizontal splits the height instead.
            return (Orientation == Orientation.Vertical) ? new Size(availableSize.Width / Rows, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height / Rows);
        }

        /// <summary>
        /// Gets the rectangle for a child at a index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>the rectangle of the child.</returns>
        private Rect GetChildRect(int index)
        {
            Size childSize = ChildSize;
            int colIndex = (int)Math.Floor(index / (double)Rows);
            int rowIndex = index % Rows;

            return (Orientation == Orientation.Horizontal) ? new Rect(childSize.Width * colIndex, childSize.Height * rowIndex, childSize.Width, childSize.Height) : new Rect(childSize.Width * rowIndex, childSize.Height * colIndex, childSize.Width, childSize.Height);
        }

        /// <summary>
        /// Gets the size of each child within the panel.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        /// <returns>return the size of each child withing the panel.</returns>
        private Size GetChildSize(Size availableSize)
        {
            UIElementCollection children = this.InternalChildren;
            IItemContainerGenerator generator = this.ItemContainerGenerator;

            // Item 0 is always realized and measured, and its size is used for every child.
            GeneratorPosition childGeneratorPosition = generator.GeneratorPositionFromIndex(0);
            bool newlyRealized;
            using (generator.StartAt(childGeneratorPosition, GeneratorDirection.Forward, true))
            {
                UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;

                if (newlyRealized)
                {
                    // Inserted at position 0 because this is item 0.
                    InsertInternalChild(0, child);
                    generator.PrepareItemContainer(child);
                }
                else
                {
                    child.InvalidateArrange();
                }

                child.Measure(availableSize);

                // The finite available size acts as a minimum, and an infinite axis uses the
                // desired size. For example, 300 available and 250 desired gives 300; 320 desired
                // gives 320.
                Size measuredSize = new Size
                {
                    Width = double.IsInfinity(availableSize.Width) ? child.DesiredSize.Width : ((availableSize.Width < child.DesiredSize.Width) ? child.DesiredSize.Width : availableSize.Width),
                    Height = double.IsInfinity(availableSize.Height) ? child.DesiredSize.Height : ((availableSize.Height < child.DesiredSize.Height) ? child.DesiredSize.Height : availableSize.Height)
                };

                return measuredSize;
            }
        }

        /// <summary>
        /// Returns a rectangle, which is inflated to include the virtualizing buffer if desired.
        /// </summary>
        private Rect GetViewportWithBuffer()
        {
            Rect rect = _viewport;
            int buffer = VirtualizingBufferColumns;
            if (buffer > 0)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    Size childSize = ChildSize;
                    // Inflate grows both sides. With buffer 1 and child width 200, 200 is added on
                    // the left and on the right. The Vertical case below does the same on the top
                    // and bottom.
                    rect.Inflate(childSize.Width * buffer, 0);
                    return rect;
                }

                rect.Inflate(0, ChildSize.Height * buffer);
            }

            return rect;
        }

        /// <summary>
        /// Invalidates the size of the child.
        /// </summary>
        private void InvalidateChildSize()
        {
            // Nothing is recomputed here. The next ChildSize read or measure rebuilds the size,
            // and _needMeasure forces children to be measured again in ArrangeChildren.
            _isChildSizeReady = false;
            _needMeasure = true;
        }

        /// <summary>
        /// Determines whether the specified orientation is valid.
        /// </summary>
        /// <param name="o">The orientation object.</param>
        /// <returns>return bool value of valid orientation.</returns>
        internal static bool IsValidOrientation(object o)
        {
            Orientation orientation = (Orientation)o;
            return (orientation == Orientation.Horizontal) || (orientation == Orientation.Vertical);
        }

        /// <summary>
        /// Determines whether the specified rows value is valid.
        /// </summary>
        /// <param name="o">The Rows value.</param>
        /// <returns>return whether the rows value is valid.</returns>
        internal static bool IsValidRows(object o)
        {
            int rows = (int)o;
            // Rows must be at least 1 because the layout divides by it and takes remainders with
            // it.
            return (rows > 0) && (rows <= int.MaxValue);
        }

        /// <summary>
        /// Measures the child elements of the panel to prepare for arranging them during the ArrangeOverride pass.
        /// </summary>
        /// <param name="availableSize">The size available for the children elements.</param>
        /// <returns>The desired size for this panel.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (ItemsCount > 0)
            {
                // The size is taken from the measure's available size rather than the extent, and
                // it marks the cached value as ready.
                _isChildSizeReady = true;
                _childSize = GetChildSize(GetChildAvailableSize(availableSize));

                // when the childsize changed inside of measure we need to re/measure
                if ((Orientation == Orientation.Horizontal) && (!Object.Equals(_extentSize.Height, ChildSize.Height * Rows)))
                {
                    _needMeasure = true;
                }
                else if ((Orientation == Orientation.Vertical) && (!Object.Equals(_extentSize.Width, ChildSize.Width * Rows)))
                {
                    _needMeasure = true;
                }
            }

            // With an infinite available size, the returned desired size is derived from child
            // size × Rows and Cols.
            UpdateExtentSize(availableSize);
            return _extentSize;
        }

        /// <summary>
        /// Handles the ScrollChanged event of the ancestor scroll viewer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.ArgumentNullException">the event args are <c>null</c>.</exception>
        public void OnAncestorScrollChanged(object sender, RoutedEventArgs args)
        {
            // The panel does not subscribe this handler itself; it has to be attached to a
            // ScrollChanged event.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            ScrollViewer scrollViewer = args.OriginalSource as ScrollViewer;
            ScrollChangedEventArgs scrollChangedEventArgs = args as ScrollChangedEventArgs;

            if ((scrollViewer != null) && (scrollChangedEventArgs != null))
            {
                // The unscrolled viewport is rebuilt only when the viewer's size or the extent
                // changed. Otherwise the stored one is reused and only the offsets change.
                if ((_originalViewport.Height != scrollViewer.ActualHeight) || (_originalViewport.Width != scrollViewer.ActualWidth) || (scrollChangedEventArgs.ExtentHeightChange != 0d) || (scrollChangedEventArgs.ExtentWidthChange != 0d))
                {
                    Point relativeLocation = scrollViewer.TranslatePoint(new Point(0, 0), this);
                    this._originalViewport = new Rect(relativeLocation, new Size(scrollViewer.ActualWidth, scrollViewer.ActualHeight));

                    // Stored without scroll offsets so the lines below can apply the current ones.
                    this._originalViewport.Offset(-scrollChangedEventArgs.HorizontalOffset, -scrollChangedEventArgs.VerticalOffset);
                }

                this._viewport = this._originalViewport;
                this._viewport.Offset(scrollChangedEventArgs.HorizontalOffset, scrollChangedEventArgs.VerticalOffset);

                // Scrolling places children immediately, without animation.
                this.UpdateChildren(scrollChangedEventArgs.VerticalOffset, false);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemsChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Controls.Primitives.ItemsChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args) {
            base.OnItemsChanged(sender, args);
            switch (args.Action) {
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
                // A negative index means the item had no realized container, so there is nothing
                // to remove.
                if (args.Position.Index >= 0)
                {
                    // Drops any transform saved for the removed item's data.
                    if (StoredTransformationBeforMove.ContainsKey(((FrameworkElement)InternalChildren[args.Position.Index]).DataContext))
                        StoredTransformationBeforMove.Remove(((FrameworkElement)InternalChildren[args.Position.Index]).DataContext);
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    this._items = null;
                }
                break;
            case NotifyCollectionChangedAction.Move:
                if (args.OldPosition.Index >= 0)
                {
                    // Saves the container's current transform keyed by its data item. When the
                    // item is regenerated at its new index, PreparingChildren restores it, so the
                    // move animates from the old spot.
                    StoredTransformationBeforMove[((FrameworkElement)InternalChildren[args.OldPosition.Index]).DataContext] = InternalChildren[args.OldPosition.Index].RenderTransform;
                    RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
                }
                break;
            }
        }

        /// <summary>
        /// Called when the orientation was changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            VirtualizingMultiLinePanel panel = sender as VirtualizingMultiLinePanel;
            if (panel != null)
            {
                // The size is rebuilt lazily. AffectsMeasure on the property triggers the layout
                // pass.
                panel.InvalidateChildSize();
            }
        }

        /// <summary>
        /// Called when the amount of rows was changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRowsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            VirtualizingMultiLinePanel panel = sender as VirtualizingMultiLinePanel;
            if (panel != null)
            {
                panel.InvalidateChildSize();
            }
        }
       
        /// <summary>
        /// Updates the children.
        /// </summary>
        /// <param name="offsetY">The y- offset.</param>
        /// <param name="animated">if set to <c>true</c> the update is animated.</param>
       
        private void UpdateChildren(double offsetY, bool animated)
        {
            UIElementCollection children = this.InternalChildren;
            // NaN marks the center offset as not yet computed for this pass; the first realized
            // child fills it in.
            this._offset = double.NaN;
            if (this.ItemContainerGenerator != null)
            {
                Rect extentRec = new Rect(this._extentSize);

                Rect viewportWithBuffer = this.GetViewportWithBuffer();
                // If the viewport misses the extent, the size check below fails. Nothing is
                // realized, and cleanup with (0, -1) removes every container except item 0's.
                viewportWithBuffer.Intersect(extentRec);

                int startIndex = 0;
                int lastVisibleIndex = -1;
                if (viewportWithBuffer.Height > 0 && viewportWithBuffer.Width > 0)
                {
                    startIndex = this.GetIndexInfo(viewportWithBuffer, out lastVisibleIndex);
                    IItemContainerGenerator generator = this.ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
                    GeneratorPosition startPos = generator.GeneratorPositionFromIndex(startIndex);

                    // An offset of 0 means startIndex already has a container at startPos.Index;
                    // otherwise the new one goes after that child.
                    int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

                    bool newlyRealized;

                    using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                    {
                        // childIndex follows currentIndex so each generated container lands at the
                        // matching internal position.
                        for (int currentIndex = startIndex; currentIndex <= lastVisibleIndex; ++currentIndex, ++childIndex)
                        {
                            UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                            if (child != null)
                            {
                                this.PreparingChildren(generator, child, newlyRealized, childIndex, children);
                                this.ArrangeChildren(currentIndex, child);

                                Rect childRec = this.GetChildRect(currentIndex);
                                if (ShowContentCenter) CalcCenterOffSet(childRec);
                                AddUpdateAnimationToChildren(childRec, child, offsetY, animated);
                            }
                        }
                    }
                }

                // Cleared only after every visible child has had the chance to be measured again.
                this._needMeasure = false;
                this.CleanUpChildren(startIndex, lastVisibleIndex);
            }
        }


        private int GetIndexInfo(Rect viewportWithBuffer, out int lastVisibleIndex)
        {
            int startIndex;
            if (Orientation == Orientation.Horizontal)
            {
                // Whole lines are realized. With Rows 2, width 200 and a viewport from 450 to
                // 1250, the start is 2 × 2 = 4 and the last is 2 × Ceiling(6.25) − 1 = 13, capped
                // at ItemsCount − 1.
                startIndex = Math.Max(0, Rows * (int)(viewportWithBuffer.X / ChildSize.Width));
                lastVisibleIndex = Math.Min(ItemsCount - 1, Rows * (int)Math.Ceiling(viewportWithBuffer.Right / ChildSize.Width) - 1);
            }
            else
            {
                startIndex = Math.Max(0, Rows * (int)(viewportWithBuffer.Y / ChildSize.Height));
                lastVisibleIndex = Math.Min(ItemsCount - 1, Rows * (int)Math.Ceiling(viewportWithBuffer.Bottom / ChildSize.Height) - 1);
            }
            return startIndex;
        }

        private void PreparingChildren(IItemContainerGenerator itemContainerGeneratorForPanel, UIElement child, bool flag, int index, UIElementCollection internalChildren)
        {
            if (flag)
            {
                // A position past the current children means the container is appended.
                if (index >= internalChildren.Count)
                {
                    this.AddInternalChild(child);
                }
                else
                {
                    this.InsertInternalChild(index, child);
                }

                itemContainerGeneratorForPanel.PrepareItemContainer(child);
            }
            // Restores the transform saved by a Move so the child animates from its previous
            // position.
            if (StoredTransformationBeforMove.ContainsKey(((FrameworkElement)child).DataContext))
            {
                child.RenderTransform = StoredTransformationBeforMove[((FrameworkElement)child).DataContext];
            }
        }
        private void ArrangeChildren(int currentIndex, UIElement child)
        {
            
            // Children are arranged at the origin with the child size. Their real position comes
            // only from the TranslateTransform set in AddUpdateAnimationToChildren.
            child.Measure(GetChildAvailableSize(_extentSize));

            if (currentIndex == 0)
            {
                // Item 0 was already measured by GetChildSize, so it is arranged only when its
                // arrange is invalid.
                if (!child.IsArrangeValid) {
                    child.Arrange(new Rect(new Point(0, 0), GetChildRect(currentIndex).Size));
                }
            }
            else
            {
                if (this._needMeasure || !child.IsMeasureValid || !child.IsArrangeValid)
                {
                    child.Measure(GetChildAvailableSize(this._extentSize));
                }
                child.Arrange(new Rect(new Point(0, 0), GetChildRect(currentIndex).Size));
            }
        }
        /// <summary>
        /// Computes the center offset of the children within the viewport,
        /// based on the HORIZONTAL or VERTICAL orientation.
        /// </summary>       
        private void CalcCenterOffSet(Rect childRec)
        {
            // Computed once per UpdateChildren from the first child. It counts the lines that fit
            // in the viewport, not Rows. For example, Horizontal with a viewport height of 700 and
            // child height 200: 3 lines fit, so (700 − 38 − 600) / 2 = 31.
            if (double.IsNaN(_offset))
            {
                if (Orientation == Orientation.Horizontal)
                {
                    int horizontalRowCount = (int)Math.Floor(_viewport.Height / childRec.Height);
                    _offset = (_viewport.Height - 38 - childRec.Height * horizontalRowCount) / 2;
                }
                else
                {
                    int verticalRowCount = (int)Math.Floor(_viewport.Width / childRec.Width);
                    _offset = (_viewport.Width - 38 - childRec.Width * verticalRowCount) / 2;
                }
            }
        }
        private void AddUpdateAnimationToChildren(Rect childRec, UIElement child, double offsetY, bool animated)
        {
            var translate = child.RenderTransform as TranslateTransform;

            // A child whose transform is not a TranslateTransform gets a new one, replacing that
            // transform. It starts at (0, offsetY).
            if (translate == null)
            {
                child.RenderTransformOrigin = new Point(0, 0);
                translate = new TranslateTransform(0, offsetY);
                child.RenderTransform = translate;
            }

            // Only a positive, finite offset is applied, and only across the lines.
            if (_offset > 0 && !double.IsInfinity(_offset))
            {
                if (Orientation == Orientation.Horizontal)
                {
                    childRec.Y += _offset;
                }
                else if (Orientation == Orientation.Vertical)
                {
                    childRec.X += _offset;
                }

            }

            // Skipped when the child is already at its target, so no redundant animation starts.
            if (childRec.Y != translate.Y || childRec.X != translate.X)
            {
                if (animated)
                {
                    TimeSpan ts = TimeSpan.FromMilliseconds(400);
                    // Compose hands off from any running animation, so a retarget continues from
                    // the current animated value over 400 ms.
                    translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(childRec.X, ts), HandoffBehavior.Compose);
                    translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(childRec.Y, ts), HandoffBehavior.Compose);
                }
                else
                {
                    translate.X = childRec.X;
                    translate.Y = childRec.Y;
                }
            }
        }


        /// <summary>
        /// Updates the size of the extent.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        private void UpdateExtentSize(Size availableSize)
        {
            if (Orientation == Orientation.Vertical)
            {
                // An infinite or zero width is replaced by Rows × child width. For example, Rows
                // 3, a 250×180 child and 10 items give 750 × (180 × 4) = 750 × 720.
                if (double.IsInfinity(availableSize.Width) || availableSize.Width == 0)
                {
                    availableSize.Width = _childSize.Width * Rows;
                }

                _extentSize = new Size(availableSize.Width, _childSize.Height * Cols);
                // With no items the height is 0, so a finite available height is used instead.
                if ((_extentSize.Height == 0) && !double.IsInfinity(availableSize.Height))
                {
                    _extentSize.Height = availableSize.Height;
                }
            }
            else
            {
                if (double.IsInfinity(availableSize.Height) || availableSize.Height == 0)
                {
                    availableSize.Height = _childSize.Height * Rows;
                }

                _extentSize = new Size(_childSize.Width * Cols, availableSize.Height);
                if ((_extentSize.Width == 0) && !double.IsInfinity(availableSize.Width))
                {
                    _extentSize.Width = availableSize.Width;
                }
            }
        }
    }
}
