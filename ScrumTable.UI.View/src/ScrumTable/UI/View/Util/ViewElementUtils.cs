using System;
using System.Windows;
using System.Windows.Media;

namespace ScrumTable.UI.View.Util
{
    /// <summary>
    /// Finds elements in the visual tree.
    /// </summary>
    public static class ViewElementUtils
    {
        /// <summary>
        /// The first element of type T below the given one, searched depth first; null if none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = (child as T) ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest element of type T above the given one; null if none.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return FindVisualParent(typeof(T), child) as T;
        }

        /// <summary>
        /// The nearest element of the given type above the given one; null if none.
        /// </summary>
        public static DependencyObject FindVisualParent(Type type, DependencyObject child)
        {
            DependencyObject parent = (child is Visual) ? VisualTreeHelper.GetParent(child) : null;
            while (parent != null && !type.IsInstanceOfType(parent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
    }
}
