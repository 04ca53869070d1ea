using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ScrumTable.Common;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Converts a field's value of SourceType to TargetType for the control and back; a value
    /// that does not convert back is not taken.
    /// </summary>
    public class ConverterGenerics : IValueConverter
    {
        public Type TargetType { get; set; }

        public Type SourceType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            object converted;
            return ObjectUtil.TryChangeType(value, targetType == typeof(object) ? TargetType ?? targetType : targetType, out converted) ? converted : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                return null;
            }
            object converted;
            return ObjectUtil.TryChangeType(value, SourceType ?? targetType, out converted) ? converted : DependencyProperty.UnsetValue;
        }
    }
}
