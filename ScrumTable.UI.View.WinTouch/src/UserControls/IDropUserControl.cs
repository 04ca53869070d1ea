using System.Windows;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// A control that takes dropped items: it tells which items it takes and where it shows the
    /// drop target.
    /// </summary>
    public interface IDropUserControl
    {
        /// <summary>The element over which the drop target is shown.</summary>
        FrameworkElement GetRootControl { get; }

        /// <summary>Whether the drop target icon is shown with a background.</summary>
        bool ShowIconWithbackground { get; }

        CanDropResult CanDrop(object objectToDrop);
    }
}
