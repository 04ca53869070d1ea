using System;

namespace ScrumTable.UI.ViewModel.Controller
{
    /// <summary>
    /// The screen the program goes to.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(NavigationTarget target)
        {
            Target = target;
        }

        public NavigationTarget Target { get; private set; }
    }
}
