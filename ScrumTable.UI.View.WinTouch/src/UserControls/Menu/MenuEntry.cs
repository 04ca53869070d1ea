using System.Collections.Generic;
using ScrumTable.UI.ViewModel.Controller;

namespace ScrumTable.UI.View.WinTouch.UserControls.Menu
{
    /// <summary>
    /// An entry of a menu: a screen to go to, or a meeting whose screens are its children.
    /// </summary>
    public class MenuEntry
    {
        public MenuEntry(string name, NavigationTarget target, params MenuEntry[] children)
        {
            Name = name;
            NavigatonTarget = target;
            Children = new List<MenuEntry>(children);
        }

        public string Name { get; private set; }

        public NavigationTarget NavigatonTarget { get; private set; }

        public IList<MenuEntry> Children { get; private set; }

        public IMenu Parent { get; set; }

        /// <summary>
        /// Whether the entry is the target or holds it among its children; a target's variant
        /// without the wizard leads to the same screen.
        /// </summary>
        public bool Leads(NavigationTarget target)
        {
            return NavigatonTarget == target
                || target.ToString() == NavigatonTarget + "NoWizard"
                || ((List<MenuEntry>)Children).Exists(child => child.Leads(target));
        }
    }
}
