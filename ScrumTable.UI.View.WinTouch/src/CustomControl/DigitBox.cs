using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    /// <summary>
    /// A text box that takes digits and the decimal separator only.
    /// </summary>
    public class DigitBox : SurfaceTextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            e.Handled = !e.Text.All(c => char.IsDigit(c) || separator.Contains(c) || c == '-');
            base.OnPreviewTextInput(e);
        }
    }
}
