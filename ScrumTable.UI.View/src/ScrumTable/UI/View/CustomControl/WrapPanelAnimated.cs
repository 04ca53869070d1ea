/*
 * After the normal wrap layout, each child's new place is compared with the place stored on it in
 * the LastPlace attached property. Its translate transform is then animated from the old offset
 * back to zero over 300 ms, so the child appears to glide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ScrumTable.UI.View.CustomControl
{
    /// <summary>
    /// A wrap panel whose children glide to their new places when the layout changes.
    /// </summary>
    public class WrapPanelAnimated : WrapPanel
    {
        private static readonly Duration MoveDuration = new Duration(TimeSpan.FromMilliseconds(300));

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arranged = base.ArrangeOverride(finalSize);
            foreach (UIElement child in InternalChildren)
            {
                Point newPlace = child.TranslatePoint(new Point(), this);
                var transform = child.RenderTransform as TranslateTransform;
                if (transform == null)
                {
                    // On a child's first arrange, it gets a transform and its place is recorded
                    // without any animation.
                    child.RenderTransform = new TranslateTransform();
                    child.SetValue(LastPlaceProperty, newPlace);
                    continue;
                }
                Point lastPlace = (Point)child.GetValue(LastPlaceProperty);
                child.SetValue(LastPlaceProperty, newPlace);
                // The start offset adds the transform's current value: a last X of 100, a new X of
                // 40 and a current offset of 0 glide from 60 to 0.
                transform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(lastPlace.X - newPlace.X + transform.X, 0, MoveDuration));
                transform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(lastPlace.Y - newPlace.Y + transform.Y, 0, MoveDuration));
            }
            return arranged;
        }

        private static readonly DependencyProperty LastPlaceProperty = DependencyProperty.RegisterAttached("LastPlace", typeof(Point), typeof(WrapPanelAnimated));
    }
}
