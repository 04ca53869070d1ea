using System;
using System.Collections.ObjectModel;
using System.Windows;
using ScrumTable.UI.View.WinTouch.UserControls;

namespace ScrumTable.UI.View.WinTouch.UserControls.Menu.MenuItems
{
    /// <summary>
    /// Holds the information about the given Menu 
    /// </summary>
    /// 
    public class MenuEntryData : Collection<MenuEntry>
    {

        /// <summary>
        /// Holds the reference to the parent ring menu
        /// </summary>
        public RingMenu ParentMenu { get; set; }

        /// <summary>
        /// Holds the action that gets invoked if the ring menu item gets clicket
        /// </summary>
        public Action<RingMenu, FrameworkElement> ClickAction { get; set; }

        /// <summary>
        /// Holds the Ressource name of the ressource for the image
        /// </summary>
        public string RessourceImg { get; set; }

        /// <summary>
        /// Holds the key value used to retrieve the correctly localized menu entry
        /// </summary>
        public string LocalizationEntry { get; set; }

        /// <summary>
        /// denotates weither the item is clickable or not
        /// </summary>
        public bool IsClickable { get; set; }
    }
}
