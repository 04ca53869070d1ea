using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ScrumTable.UI.View.Util
{
    /// <summary>
    /// Binds properties of elements to a path of a source object.
    /// </summary>
    public static class BindingUtil
    {
        public static BindingExpressionBase BindSourcePath(DependencyObject target, DependencyProperty property, string path, object source)
        {
            return BindSourcePath(target, property, path, source, null, null, BindingMode.Default);
        }

        public static BindingExpressionBase BindSourcePath(DependencyObject target, DependencyProperty property, string path, object source, BindingMode mode)
        {
            return BindSourcePath(target, property, path, source, null, null, mode);
        }

        /// <summary>
        /// Binds the target's property to the path of the source, through the converter and
        /// checked by the rule where they are given.
        /// </summary>
        public static BindingExpressionBase BindSourcePath(DependencyObject target, DependencyProperty property, string path, object source, IValueConverter converter, ValidationRule rule = null, BindingMode mode = BindingMode.Default)
        {
            Binding binding = CreateBindSourcePath(path, source, converter, mode);
            if (rule != null)
            {
                binding.ValidationRules.Add(rule);
            }
            return BindingOperations.SetBinding(target, property, binding);
        }

        public static Binding CreateBindSourcePath(string path, object source, IValueConverter converter, BindingMode mode)
        {
            return new Binding(path) { Source = source, Converter = converter, Mode = mode };
        }
    }
}
