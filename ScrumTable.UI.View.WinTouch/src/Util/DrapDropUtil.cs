/*
 * Starts a Surface drag-and-drop once a touch or mouse contact has moved more than 10 units on
 * either axis from where it went down. InputDown records the start point relative to the wrapped
 * element, and InputMoved compares later positions against it. Past the threshold, StartDrag finds
 * the nearest TDataContext ancestor, or else descendant, and builds a TCursor bound to its data
 * context. It then begins the drag with the triggering device and reports the outcome through the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Input;
using ScrumTable.UI.View.Util;

namespace ScrumTable.UI.View.WinTouch.Util
{
    public class DrapDropUtil
    {
        private readonly IInputElement _element;

        public Point? ContactStart { get; set; }

        public DrapDropUtil(IInputElement element)
        {
            _element = element;
        }

        public void InputDown(InputEventArgs e)
        {
            ContactStart = e.Device.GetPosition(_element);
        }

        public void InputMoved<TCursor, TDataContext>(InputEventArgs e, Action<bool> dragStartet)
            where TCursor : FrameworkElement, new()
            where TDataContext : FrameworkElement
        {
            // Moves without a prior InputDown, or after a drag has started, are ignored.
            if (ContactStart == null) return;
            var p = e.Device.GetPosition(_element);
            var v = Math.Abs(ContactStart.Value.X - p.X);
            var h = Math.Abs(ContactStart.Value.Y - p.Y);
            // Example: start (0,0) and current (5,12) give a Y difference of 12, so the drag
            // starts.
            if (v > 10 || h > 10)
            {
                Application.Current.MainWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                StartDrag<TCursor, TDataContext>(e, dragStartet);
                // Clearing the start point stops further moves of the same press from starting a
                // second drag.
                ContactStart = null;
            }
        }

        public static void StartDrag<TCursor, TDataContext>(InputEventArgs inputArgs, Action<bool> dragStartet)
            where TCursor : FrameworkElement, new()
            where TDataContext : FrameworkElement
        {
            var element = inputArgs.OriginalSource as FrameworkElement;
            var owner = element.FindVisualParent<TDataContext>()
                ?? element.FindVisualChild<TDataContext>();
            if (owner == null) return;

            var cursor = new TCursor { DataContext = owner.DataContext };
            var allcontacts =
                new List<InputDevice> { inputArgs.Device };
            // The triggering device comes first, and the other captured touches are added without
            // repeating it.
            allcontacts.AddRange(owner.TouchesCapturedWithin.Where(contact => contact != inputArgs.Device));

            var dragSource = (FrameworkElement)owner;
            // If the mouse button is already up, no drag begins and the callback is never invoked.
            if (!IsContactActive(inputArgs)) return;
            var result = SurfaceDragDrop.BeginDragDrop(
                dragSource, owner,
                cursor, owner.DataContext,
                allcontacts,
                DragDropEffects.Move);
            dragStartet(result != null);
        }

        public static bool IsContactActive(InputEventArgs inputArgs)
        {
            var mouse = inputArgs.Device as MouseDevice;
            if (mouse != null)
            {
                // Synchronize refreshes the button state, so a release after this event was raised
                // is seen.
                mouse.Synchronize();
                if (mouse.LeftButton == MouseButtonState.Released && mouse.Target != null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
