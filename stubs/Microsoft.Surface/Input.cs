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

    /// <summary>Without the Surface shell there is no one to tell that the program has loaded.</summary>
    public static class ApplicationServices
    {
        public static void SignalApplicationLoadComplete() { }
    }
}

namespace Microsoft.Surface.Presentation.Input
{
    using System.Windows.Input;

    public static class InputDeviceExtensions
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<InputDevice, System.Collections.Generic.Dictionary<object, object>> UserData =
            new System.Runtime.CompilerServices.ConditionalWeakTable<InputDevice, System.Collections.Generic.Dictionary<object, object>>();

        /// <summary>Keeps a value with the device under the key, for as long as the device lives.</summary>
        public static void SetUserData(this InputDevice device, object key, object value)
        {
            UserData.GetOrCreateValue(device)[key] = value;
        }

        public static object GetUserData(this InputDevice device, object key)
        {
            object value;
            return UserData.GetOrCreateValue(device).TryGetValue(key, out value) ? value : null;
        }

        /// <summary>The element that captured the mouse, stylus or touch device, or null.</summary>
        public static IInputElement GetCaptured(this InputDevice device)
        {
            var touch = device as TouchDevice;
            if (touch != null) return touch.Captured;
            var stylus = device as StylusDevice;
            if (stylus != null) return stylus.Captured;
            return Mouse.Captured;
        }

        /// <summary>Captures the device to the element, or releases it for null.</summary>
        public static bool Capture(this InputDevice device, IInputElement element)
        {
            var touch = device as TouchDevice;
            if (touch != null) return touch.Capture(element);
            var stylus = device as StylusDevice;
            if (stylus != null) return stylus.Capture(element);
            return Mouse.Capture(element);
        }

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

        /// <summary>A plain touch screen recognizes no tags, only fingers.</summary>
        public static bool GetIsTagRecognized(this System.Windows.Input.TouchDevice device) { return false; }

        /// <summary>The tag under a touch; a plain touch screen reads none, so it is the empty tag.</summary>
        public static Microsoft.Surface.Presentation.Controls.TagData GetTagData(this System.Windows.Input.TouchDevice device) { return new Microsoft.Surface.Presentation.Controls.TagData(-1, -1); }
    }
}

namespace Microsoft.Surface.Presentation.Palettes
{
}
