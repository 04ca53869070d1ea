/*
 * A logger type for navigation that adds nothing to its generic Logger base.
 */
using ScrumTable.Common.Logging;
using System.Security.Principal;

namespace ScrumTable.UI.ViewModel.Logging
{
    public class NavigationLogger : Logger<NavigationLogger>
    { 
        protected NavigationLogger()
        {
            
        }
    }
}
