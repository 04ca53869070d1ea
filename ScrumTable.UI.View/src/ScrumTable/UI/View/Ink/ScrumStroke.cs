using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;

namespace ScrumTable.UI.View.Ink
{
    /// <summary>
    /// A freehand stroke of the drawing pad, started at a point and extended while drawing.
    /// </summary>
    public class ScrumStroke : Stroke
    {
        public ScrumStroke(Point start, Point end, DrawingAttributes attributes)
            : base(new StylusPointCollection { new StylusPoint(start.X, start.Y), new StylusPoint(end.X, end.Y) }, attributes)
        {
        }

        protected Point Start
        {
            get { return (Point)StylusPoints.First(); }
        }

        protected Point End
        {
            get { return (Point)StylusPoints.Last(); }
        }

        /// <summary>
        /// Ends the drawing of the stroke: repeated points are dropped.
        /// </summary>
        public void Pack()
        {
            for (int i = StylusPoints.Count - 1; i > 0 && StylusPoints.Count > 2; --i)
            {
                if (StylusPoints[i].ToPoint() == StylusPoints[i - 1].ToPoint())
                {
                    StylusPoints.RemoveAt(i);
                }
            }
        }
    }
}
