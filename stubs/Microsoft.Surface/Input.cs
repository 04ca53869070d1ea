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
    public static class TouchExtensions
    {
        public static void EnableSurfaceInput(Window window) { }
    }
}

namespace Microsoft.Surface.Presentation.Palettes
{
}
