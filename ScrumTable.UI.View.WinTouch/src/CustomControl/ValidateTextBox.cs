/*
 * Text box that checks its text when it loses focus and marks failure with a red border two units
 * thick. Validate saves the original border on first use, restores it when the text passes or
 * there is no DataContext, and otherwise shows red.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    /// <summary>
    /// Element kontrolki s overou validaci.
    /// </summary>
    public partial class ValidateTextBox : SurfaceTextBox
    {   

        /// <summary>
        /// Validacni expression.
        /// </summary>
        public string ValidateRegex { get; set; }

        /// <summary>
        /// zda se nachha oveřovat jako jmeno souboru.
        /// </summary>
        public bool ValidateFileName { get; set; }

        private Thickness _oldThickness = new Thickness(0);
        private Brush _oldBorderBrush = null;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ValidateTextBox()
        {
        }

        /// <summary>
        /// Overa validaci.
        /// </summary>
        /// <returns>Jsou-li data validni</returns>
        public bool Validate()
        {
            // The first call captures the border; if BorderBrush was null, capture repeats on
            // later calls.
            if (_oldBorderBrush == null)
            {
                _oldBorderBrush = BorderBrush;
                _oldThickness = BorderThickness;
            }

            // Without a DataContext the text counts as valid and no rules run.
            if (DataContext == null || GetValidationRuleResults())
            {
                BorderBrush = _oldBorderBrush ?? BorderBrush;
                BorderThickness = _oldThickness;

                return true;
            }

            BorderBrush = Brushes.Red;
            BorderThickness = new Thickness(2);

            return false;
        }

        private bool GetValidationRuleResults()
        {
            // The && skips the file-name check whenever the regex check fails.
            return (ValidateAsRegex()&&ValidateAsFileName());            
        }

        /// <summary>
        /// Overa ridkostni vyraz.
        /// </summary>
        private bool ValidateAsRegex()
        {
            // A null or empty pattern accepts any text; otherwise each call builds a new compiled
            // Regex.
            return string.IsNullOrEmpty(ValidateRegex) ||
                new Regex(ValidateRegex, RegexOptions.Compiled).IsMatch(Text);

        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            Validate();
            base.OnLostFocus(e);
        }
    }
}
