/*
 * Holds only the ScrumViewModelData that Unity injects into ScrumData; the setter stores it in a
 * backing field without raising property change.
 */
using Unity;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel.Tools
{
    public class UndoRedoHistoryViewModel : ViewModelBase
    {
        private ScrumViewModelData _scrumData;
        [Dependency]
        public ScrumViewModelData ScrumData 
        {
            get
            {
                return _scrumData;
            }
            set
            {
                _scrumData = value;
            }
        }
    }
}
