/*
 * Holds only the ScrumViewModelData that Unity injects into ScrumData.
 */
using Unity;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel.Tools
{
    public class ViewModelTool : ViewModelBase
    {
        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }
    }
}
