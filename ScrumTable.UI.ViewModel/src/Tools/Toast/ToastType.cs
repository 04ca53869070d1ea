/*
 * Kinds of toast notification; Error is the only kind.
 */
namespace ScrumTable.UI.ViewModel.Tools.Toast
{
	public enum ToastType
	{
		Error
	}
}
