using System.Collections.ObjectModel;

namespace ScrumTable.UI.View.WinTouch.UserControls.Menu.MenuItems
{
    /// <summary>
    /// A collection of objects typed as MenuEntry.
    /// </summary>
    public class MenuList : Collection<MenuEntry>
    {
        private readonly IMenu _parent;

        public MenuList(IMenu parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Reacts when an item is added to the collection, and
        /// assigns the parent menu to it.
        /// </summary>
        protected override void InsertItem(int index, MenuEntry item)
        {
            // Every inserted entry gets this list's menu as its parent before it joins the
            // collection.
            item.Parent = _parent;
            base.InsertItem(index, item);
        }
    }
}
