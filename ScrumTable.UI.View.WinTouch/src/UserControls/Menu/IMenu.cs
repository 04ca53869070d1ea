using System.Collections.Generic;

namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
    /// <summary>
    /// A menu of entries that lead to screens.
    /// </summary>
    public interface IMenu
    {
        IList<MenuEntry> Entries { get; }

        void Open(MenuEntry entry);
    }
}
