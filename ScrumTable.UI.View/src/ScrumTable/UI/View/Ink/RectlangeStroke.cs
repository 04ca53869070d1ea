using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace ScrumTable.UI.View.Ink
{
    /// <summary>
    /// A rectangle with the start and the current point of the stroke as opposite corners.
    /// </summary>
    public class RectlangeStroke : ScrumStroke
    {
        public RectlangeStroke(Point start, Point end, DrawingAttributes attributes) : base(start, end, attributes)
        {
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(drawingAttributes.Color), drawingAttributes.Width), new Rect(Start, End));
        }
    }
}
