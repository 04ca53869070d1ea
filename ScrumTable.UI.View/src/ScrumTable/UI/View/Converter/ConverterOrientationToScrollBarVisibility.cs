/*
 * Maps an Orientation to a ScrollBarVisibility so that only the scroll bar running along the
 * orientation is shown, with IsVertical telling which scroll bar this converter instance serves.
 * The conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ScrumTable.UI.View.Converter {
    [ValueConversion(typeof(Orientation), typeof(ScrollBarVisibility))]
    public class ConverterOrientationToScrollBarVisibility : IValueConverter {

        public bool IsVertical { get; set; }
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            // A null or non-Orientation value makes this cast throw.
            Orientation orientation =
                (Orientation)value;

            // For example, Horizontal with IsVertical true hides the vertical bar.
            if (orientation == Orientation.Horizontal && IsVertical == true) {
                return ScrollBarVisibility.Hidden;
            }
            else if (orientation == Orientation.Horizontal && IsVertical == false) {
                return ScrollBarVisibility.Visible;
            }
            else if (orientation == Orientation.Vertical && IsVertical == true) {
                return ScrollBarVisibility.Visible;
            }
            else if (orientation == Orientation.Vertical && IsVertical == false) {
                return ScrollBarVisibility.Hidden;
            }
            // Reached only for a value that is neither Horizontal nor Vertical.
            return null;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
