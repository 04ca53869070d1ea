using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.ViewModel.View
{
    /// <summary>
    /// The scrum map: the meetings of a sprint to go to, and the log-out.
    /// </summary>
    public class ScrumMapViewModel : ViewModelBase
    {
        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }
    }
}
