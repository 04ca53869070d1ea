/*
 * Delegate signature for handlers that receive NavigationEventArgs on a change.
 */
namespace ScrumTable.UI.ViewModel.Controller
{
	public delegate void ChangedEventHandler(object sender, NavigationEventArgs e);
}
