using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace ScrumTable.UI.View.Ink
{
    /// <summary>
    /// A straight line from where the stroke started to where it is now.
    /// </summary>
    public class LineStroke : ScrumStroke
    {
        public LineStroke(Point start, Point end, DrawingAttributes attributes) : base(start, end, attributes)
        {
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            drawingContext.DrawLine(new Pen(new SolidColorBrush(drawingAttributes.Color), drawingAttributes.Width), Start, End);
        }
    }
}
