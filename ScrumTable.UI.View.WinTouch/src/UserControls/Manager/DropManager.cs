using System.Windows;
using Microsoft.Surface.Presentation;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls.Manager
{
    /// <summary>
    /// Tells a dragged item over the window whether it may be dropped where it is: over a control
    /// that takes drops, the control's answer decides, and elsewhere it may not.
    /// </summary>
    public class DropManager
    {
        public DropManager(Window window)
        {
            window.PreviewDragOver += OnDragOver;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var cursor = e.Data.GetData(typeof(SurfaceDragCursor)) as SurfaceDragCursor;
            var element = e.OriginalSource as DependencyObject;
            if (cursor == null || element == null)
            {
                return;
            }
            var target = (element as IDropUserControl) ?? ViewElementUtils.FindVisualParent(typeof(IDropUserControl), element) as IDropUserControl;
            if (target != null)
            {
                e.Effects = ((target.CanDrop(cursor.Data) & CanDropResult.CanDrop) != 0) ? cursor.AllowedEffects : DragDropEffects.None;
                e.Handled = true;
            }
        }
    }
}
