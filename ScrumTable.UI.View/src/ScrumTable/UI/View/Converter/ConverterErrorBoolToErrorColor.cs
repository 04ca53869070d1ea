/*
 * Only a boxed true gives the red brush; false, null or any non-bool value gives the transparent
 * brush, and a colour cannot be converted back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Red where there is an error, otherwise no colour.
    /// </summary>
    public class ConverterErrorBoolToErrorColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Brushes.Red : Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
