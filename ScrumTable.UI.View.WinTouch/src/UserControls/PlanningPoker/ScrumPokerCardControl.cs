using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls.PlanningPoker
{
    /// <summary>
    /// A planning poker card: its text on its colour, or its back while it is hidden.
    /// </summary>
    public class ScrumPokerCardControl : UserControl
    {
        public ScrumPokerCardControl()
        {
            Width = 80;
            Height = 120;
            var text = new TextBlock { FontSize = 32, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            var card = new Border { Child = text, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(2), BorderBrush = System.Windows.Media.Brushes.Black };
            card.SetBinding(Border.BackgroundProperty, new Binding("Color"));
            Content = card;
        }
    }
}
