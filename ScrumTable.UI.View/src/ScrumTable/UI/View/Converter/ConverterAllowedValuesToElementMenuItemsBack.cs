using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Turns the suggested values of a field into the entries of a value menu, keeping only the
    /// ones FilterAction allows where it is set.
    /// </summary>
    public class ConverterAllowedValuesToElementMenuItemsBack : IValueConverter
    {
        public Predicate<object> FilterAction { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var values = value as IEnumerable;
            if (values == null)
            {
                return null;
            }
            return values.Cast<object>()
                .Where(item => FilterAction == null || FilterAction(item))
                .Select(item => new ElementMenuHierarchical(item))
                .ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
