using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    /// <summary>
    /// Zajist reseni chovani ScrollViewbru v ramci ScrumTable aplikace v TouchScree zarizeni.
    /// </summary>
    public class ScrumTableScrollViewer : SurfaceScrollViewer
    {   
        /// <summary>
        /// Ridi rolovani pomoci kolecka na mysi. Umoznuje rolovat pouze ramci okna, co je k dispozici.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Umozni scrollovat pouzej tehdy, kdyz je povoleno. 
            if (ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible ||
                 ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible )
                base.OnMouseWheel(e);
        }

        /// <summary>
        /// Vlastni metoda OnGotTouchCapture.
        /// Pokud orpegistrujete OnTouchDown, prestaneme reagovat na Drag and Drop Events
        /// Podminka je ta, ze se nastavi OnTouchDown jako handled.
        /// </summary>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            // A touch capture is dropped as soon as it is gained and the base handler is skipped,
            // so the touch stays free for drag-and-drop. With the empty OnTouchDown and
            // OnMouseDown overrides, those base handlers never run for this viewer.
            ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Pokud je pouzit jako preview event vlaka to chovani jako zpracovane dale, legrace skonci
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
        }
        /// <summary>
        /// Same as OnTouchDown metoda.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }

    }
}
