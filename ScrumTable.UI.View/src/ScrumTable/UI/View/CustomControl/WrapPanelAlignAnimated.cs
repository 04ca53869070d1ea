using System.Windows;

namespace ScrumTable.UI.View.CustomControl
{
    /// <summary>
    /// An animated wrap panel whose children in one line share the line's widest width.
    /// </summary>
    public class WrapPanelAlignAnimated : WrapPanelAnimated
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            double widest = 0;
            foreach (UIElement child in InternalChildren)
            {
                widest = System.Math.Max(widest, child.DesiredSize.Width);
            }
            ItemWidth = (widest > 0) ? widest : double.NaN;
            return base.MeasureOverride(constraint);
        }
    }
}
