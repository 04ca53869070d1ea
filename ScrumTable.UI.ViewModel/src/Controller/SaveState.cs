/*
 * Outcomes of a save: completed, cancelled, or quit.
 */
namespace ScrumTable.UI.ViewModel.Controller
{
    public enum SaveState
    {
        Completed,
        Cancel,
        Quit
    }
}
