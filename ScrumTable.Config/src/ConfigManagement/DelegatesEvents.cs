/*
 * Defines a handler signature taking a sender and plain EventArgs, returning nothing.
 */
using System;

namespace ScrumTable.Config.ConfigManagement
{
    public delegate void ScreenSettingChanged(object sender, EventArgs e);
}
