using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// A list whose items can be dragged to other controls and which takes dropped items: a drop
    /// is taken where CanDragDrop allows it, and with AddOnDrop the item joins the list.
    /// </summary>
    public class SurfaceDragDropListBox : SurfaceListBox
    {
        private readonly DrapDropUtil _dragDrop;
        private bool _multipleColumnsRows;
        private Size _multipleColumnsRowsSize = new Size(double.NaN, double.NaN);

        public SurfaceDragDropListBox()
        {
            _dragDrop = new DrapDropUtil(this);
            IsItemSelectable = true;
            CanDragDrop = item => CanDropResult.CanDrop;
            SurfaceDragDrop.AddDropHandler(this, OnDrop);
        }

        /// <summary>The list box itself, for callers that set up the list through it.</summary>
        public SurfaceDragDropListBox TheListBox
        {
            get { return this; }
        }

        /// <summary>Whether and why an item may be dropped on the list.</summary>
        public Func<object, CanDropResult> CanDragDrop { get; set; }

        /// <summary>Whether a dropped item is added to the list's items.</summary>
        public bool AddOnDrop { get; set; }

        /// <summary>Whether an item stays selected when it is touched.</summary>
        public bool IsItemSelectable { get; set; }

        /// <summary>Whether the items fill rows and columns instead of a single column.</summary>
        public bool MultipleColumnsRows
        {
            get { return _multipleColumnsRows; }
            set
            {
                _multipleColumnsRows = value;
                UpdatePanel();
            }
        }

        /// <summary>The size of each item where the items fill rows and columns.</summary>
        public Size MultipleColumnsRowsSize
        {
            get { return _multipleColumnsRowsSize; }
            set
            {
                _multipleColumnsRowsSize = value;
                UpdatePanel();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!IsItemSelectable && SelectedIndex != -1)
            {
                SelectedIndex = -1;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            InputDown(e);
        }

        /// <summary>
        /// A card in the list drags itself, so a press on it starts no drag of the list's item.
        /// </summary>
        private void InputDown(InputEventArgs e)
        {
            if (((DependencyObject)e.OriginalSource).FindVisualParent<ScrumItemControl>() == null && !(e.OriginalSource is ScrumItemControl))
            {
                _dragDrop.InputDown(e);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            _dragDrop.InputMoved<ContentControl, ListBoxItem>(e, started => { });
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _dragDrop.ContactStart = null;
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            _dragDrop.ContactStart = null;
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            InputDown(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            _dragDrop.InputMoved<ContentControl, ListBoxItem>(e, started => { });
        }

        private void OnDrop(object sender, SurfaceDragDropEventArgs e)
        {
            if (!AddOnDrop || (CanDragDrop(e.Cursor.Data) & CanDropResult.CanDrop) == 0)
            {
                return;
            }
            var items = ItemsSource as IList;
            if (items != null && !items.Contains(e.Cursor.Data))
            {
                items.Add(e.Cursor.Data);
            }
            else if (ItemsSource == null && !Items.Contains(e.Cursor.Data))
            {
                Items.Add(e.Cursor.Data);
            }
        }

        private void UpdatePanel()
        {
            var panel = new FrameworkElementFactory(_multipleColumnsRows ? typeof(WrapPanel) : typeof(StackPanel));
            if (_multipleColumnsRows)
            {
                panel.SetValue(WrapPanel.ItemWidthProperty, _multipleColumnsRowsSize.Width);
                panel.SetValue(WrapPanel.ItemHeightProperty, _multipleColumnsRowsSize.Height);
            }
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}
