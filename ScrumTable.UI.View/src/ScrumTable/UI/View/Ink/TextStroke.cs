using System.Globalization;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace ScrumTable.UI.View.Ink
{
    /// <summary>
    /// A text written on the pad at the start of the stroke, sized by the stroke's box.
    /// </summary>
    public class TextStroke : ScrumStroke
    {
        public TextStroke(Point start, Point end, DrawingAttributes attributes) : base(start, end, attributes)
        {
        }

        public string Text { get; set; }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            var text = new FormattedText(Text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"),
                System.Math.Max(8, End.Y - Start.Y), new SolidColorBrush(drawingAttributes.Color));
            drawingContext.DrawText(text, Start);
        }
    }
}
