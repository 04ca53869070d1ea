// Stand-in for the input part of the Microsoft Surface SDK: on a plain Windows machine there is no
// Surface shell, so there is no text input panel to hide and touch input needs no enabling.
using System;
using System.Windows;

namespace Microsoft.Surface
{
    public static class SurfaceKeyboard
    {
        public static void SuppressTextInputPanel(IntPtr windowHandle) { }
    }
}

namespace Microsoft.Surface.Presentation.Input
{
    using System.Windows.Input;

    public static class InputDeviceExtensions
    {
        /// <summary>The position of a mouse, stylus or touch device relative to the element.</summary>
        public static Point GetPosition(this InputDevice device, IInputElement relativeTo)
        {
            var touch = device as TouchDevice;
            if (touch != null) return touch.GetTouchPoint(relativeTo).Position;
            var stylus = device as StylusDevice;
            if (stylus != null) return stylus.GetPosition(relativeTo);
            return Mouse.GetPosition(relativeTo);
        }
    }

    public static class TouchExtensions
    {
        public static void EnableSurfaceInput(Window window) { }
    }
}

namespace Microsoft.Surface.Presentation.Palettes
{
}
