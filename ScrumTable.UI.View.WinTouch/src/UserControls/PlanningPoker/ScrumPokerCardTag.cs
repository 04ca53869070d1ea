using System.Windows;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.UserControls.PlanningPoker
{
    /// <summary>
    /// What a planning poker card placed on the table shows around itself.
    /// </summary>
    public class ScrumPokerCardTag : TagVisualization
    {
        public ScrumPokerCardTag()
        {
            CardBorder = new Border { Width = 140, Height = 200, CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(4) };
            Content = CardBorder;
        }

        public Border CardBorder { get; private set; }
    }
}
