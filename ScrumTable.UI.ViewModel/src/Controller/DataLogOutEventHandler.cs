/*
 * Delegate signature for data log-out notifications with plain EventArgs.
 */
using System;

namespace ScrumTable.UI.ViewModel.Controller
{
    public delegate void DataLogOutEventHandler(object sender, EventArgs e);
}
