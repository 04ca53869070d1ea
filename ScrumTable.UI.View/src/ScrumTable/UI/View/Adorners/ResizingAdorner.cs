/*
 * Adds one half-transparent corner thumb to the adorned element as the adorner's only visual
 * child. Dragging the thumb sets the element's Width and Height to its rendered size plus the drag
 * change. Each new size stays within the element's min and max and never goes below the thumb's
 * size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ScrumTable.UI.View.Adorners
{
    /// <summary>
    /// A thumb at the lower right corner of an element that resizes it.
    /// </summary>
    public class ResizingAdorner : Adorner
    {
        private const double ThumbSize = 30;
        private readonly Thumb _corner = new Thumb { Width = ThumbSize, Height = ThumbSize, Cursor = Cursors.SizeNWSE, Opacity = 0.5 };
        private readonly VisualCollection _visuals;

        public ResizingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _visuals = new VisualCollection(this) { _corner };
            _corner.DragDelta += OnCornerDragDelta;
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Places the thumb so that its lower right corner meets the element's lower right
            // corner; a 200 by 100 element puts it at (170, 70).
            _corner.Arrange(new Rect(finalSize.Width - ThumbSize, finalSize.Height - ThumbSize, ThumbSize, ThumbSize));
            return finalSize;
        }

        private void OnCornerDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only framework elements have a Width and Height to set, so the drag does nothing for
            // any other adorned element.
            var element = AdornedElement as FrameworkElement;
            if (element == null)
            {
                return;
            }
            element.Width = Clamp(element.ActualWidth + e.HorizontalChange, element.MinWidth, element.MaxWidth);
            element.Height = Clamp(element.ActualHeight + e.VerticalChange, element.MinHeight, element.MaxHeight);
        }

        private static double Clamp(double value, double min, double max)
        {
            // The lower bound is the larger of min and the thumb size, and it is applied after
            // capping at max, so it wins even where max is smaller: with min 0, a value of 10
            // gives 30.
            return System.Math.Max(System.Math.Max(min, ThumbSize), System.Math.Min(max, value));
        }
    }
}
