using System.Windows;
using System.Windows.Media;

namespace ScrumTable.UI.View.CustomControl {
    /// <summary>
    /// Helpers for walking the logical and visual trees and for setting up render transforms.
    /// </summary>
    internal static class WindowUtilities {
        /// <summary>
        /// Ensures the render transform on an element to one that contains a center weighted origin rotation by default.
        /// </summary>
        /// <param name="element">The element to set the render transform on.</param>
        public static void EnsureRenderTransform(UIElement element) {
            // A null element is ignored. Any existing render transform is replaced.
            if (element != null) {
                TransformGroup transformGroup = new TransformGroup();
                transformGroup.Children.Add(new ScaleTransform(1.0, 1.0));
                transformGroup.Children.Add(new SkewTransform(0.0, 0.0));
                transformGroup.Children.Add(new RotateTransform(0.0));
                transformGroup.Children.Add(new TranslateTransform(0.0, 0.0));
                element.RenderTransform = transformGroup;
                // A centered origin makes the scale and rotate parts pivot on the middle of the
                // element.
                element.RenderTransformOrigin = new Point(0.5, 0.5);
            }
        }

        /// <summary>
        /// Gets the visual ancestor by visually moving up the logical tree until one is found that is of the given type.
        /// </summary>
        /// <typeparam name="T">The element type to look for.</typeparam>
        /// <param name="descendent">The element to start with.</param>
        /// <returns>The element found, or null if not found.</returns>
        public static T GetVisualAncestorByLogicalTree<T>(DependencyObject descendent) where T : class {
            DependencyObject parent = descendent;
            T result = null;

            // The check starts with descendent itself, so an element of type T returns itself. The
            // walk stops where the logical parent is null.
            while (parent != null && (result = parent as T) == null) {
                parent = LogicalTreeHelper.GetParent(parent);
            }

            return result;
        }

        /// <summary>
        /// Gets the parent window.
        /// </summary>
        internal static Window GetWindow(DependencyObject childObject) {
            // When Window.GetWindow returns null, the visual parents are walked instead, starting
            // above childObject. The result is null if no Window is found.
            Window window = Window.GetWindow(childObject);
            if (window == null) {
                DependencyObject descendent = childObject;
                while ((window == null) && (descendent != null)) {
                    descendent = VisualTreeHelper.GetParent(descendent);
                    if (descendent != null) {
                        window = descendent as Window;
                    }
                }
            }

            return window;
        }

        /// <summary>
        /// Tries to find the visual ancestor by visually moving up the tree until one is found that is of the given type.  
        /// </summary>
        /// <typeparam name="T">The element type to look for.</typeparam>
        /// <param name="descendent">The element to start with as the base child element.</param>
        /// <param name="ancestor">Out param, the element found by moving up the visual tree, or null if not found.</param>
        /// <returns>Whether the desired element was found.</returns>
        public static bool TryGetVisualAncestor<T>(DependencyObject descendent, out T ancestor) where T : class {
            DependencyObject parent = descendent;
            ancestor = null;

            // The check includes descendent itself. descendent and each parent must be a Visual or
            // Visual3D, because VisualTreeHelper.GetParent rejects other objects.
            while (parent != null) {
                if ((ancestor = parent as T) != null) {
                    break;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return (ancestor != null);
        }
    }
}
