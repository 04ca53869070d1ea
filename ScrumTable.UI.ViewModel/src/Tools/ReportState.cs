/*
 * Selection progress of a report: not selected, selecting, selected.
 */
namespace ScrumTable.UI.ViewModel.Tools {
	public enum ReportState {
		NotSelected,
		Selecting,
		Selected
	}
}
