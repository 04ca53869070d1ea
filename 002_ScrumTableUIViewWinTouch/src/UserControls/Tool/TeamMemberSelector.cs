using System.Linq;
using System.Windows.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The members of the current project's team.
    /// </summary>
    public class TeamMemberSelector : ScrumUserControl
    {
        private readonly ListBox _members = new ListBox { DisplayMemberPath = "Name" };

        public TeamMemberSelector()
        {
            Content = _members;
            Loaded += (sender, e) => _members.ItemsSource = (ScrumData == null || ScrumData.CurrentProject == null)
                ? null
                : ScrumData.CurrentProject.Members.OrderBy(member => member.Name).ToList();
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }
    }
}
