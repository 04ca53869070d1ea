/*
 * Delegate signature for log-in notifications with plain EventArgs.
 */
using System;
using ScrumTable.Config.ConfigManagement;

namespace ScrumTable.UI.ViewModel.Controller
{
    public delegate void LogInEventHandler(object sender, EventArgs e);
}
