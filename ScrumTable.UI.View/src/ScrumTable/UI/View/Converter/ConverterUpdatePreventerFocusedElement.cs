using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Keeps a control that has the keyboard focus from being overwritten by its source while
    /// the user types in it; otherwise converts through the inner converter.
    /// </summary>
    public class ConverterUpdatePreventerFocusedElement : IValueConverter
    {
        private readonly UIElement _element;
        private readonly IValueConverter _inner;

        public ConverterUpdatePreventerFocusedElement(UIElement element, IValueConverter inner)
        {
            _element = element;
            _inner = inner;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_element != null && _element.IsKeyboardFocusWithin)
            {
                return Binding.DoNothing;
            }
            return (_inner == null) ? value : _inner.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (_inner == null) ? value : _inner.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
