/*
 * Delegate signature for log-out notifications with plain EventArgs.
 */
using System;

namespace ScrumTable.UI.ViewModel.Controller
{
    public delegate void LogOutEventHandler(object sender, EventArgs e);
}
