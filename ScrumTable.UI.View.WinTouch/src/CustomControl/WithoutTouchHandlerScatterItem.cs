using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    /// <summary>
    /// A scatter item that leaves touches to its content instead of turning them into moves of
    /// the item.
    /// </summary>
    public class WithoutTouchHandlerScatterItem : ScatterViewItem
    {
        protected override void OnTouchDown(TouchEventArgs e)
        {
            e.Handled = false;
        }
    }
}
