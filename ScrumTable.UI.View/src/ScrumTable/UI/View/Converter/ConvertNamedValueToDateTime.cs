using System;
using System.Globalization;
using System.Windows.Data;
using ScrumTable.Common.Collections;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Shows the value of a report parameter as a date, and keeps a picked date as its value.
    /// </summary>
    public class ConvertNamedValueToDateTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var namedValue = value as NamedValue;
            DateTime date;
            return (namedValue != null && DateTime.TryParse(namedValue.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) ? (object)date : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return null;
            }
            string text = ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new NamedValue(text, text);
        }
    }
}
