using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    /// <summary>
    /// Omezuje schopnost ScrollViwer chovat se interaktivne.
    /// </summary>
    public class NoTouchScrollViewerScrollViewer : SurfaceScrollViewer
    {
        /// <summary>
        /// The base handler is not called and Handled is left unset, so the wheel event keeps
        /// routing to ancestors.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // ignoruj        
        }


        /// <summary>
        /// Tunneling touch events also skip the base handling. The empty overrides below do the
        /// same for bubbling touch and mouse events.
        /// </summary>
        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
        }

        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnTouchMove(TouchEventArgs e)
        {
        }

        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
        }
        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
        }
        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
        }
        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
        }
        /// <summary>
        /// Zastavi provedeni.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }

    }
}
