using System.Windows;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The round button of the tools.
    /// </summary>
    public class ToolButton : SurfaceButton
    {
        public ToolButton()
        {
            Width = Height = 60;
            Margin = new Thickness(5);
        }
    }
}
