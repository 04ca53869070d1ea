using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Turns a number into a proportional grid length, so grid parts share space by value.
    /// </summary>
    public class ConverterValueToStarLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double length = (value is double) ? (double)value : 0;
            return new GridLength(Math.Max(0, length), GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((GridLength)value).Value;
        }
    }
}
