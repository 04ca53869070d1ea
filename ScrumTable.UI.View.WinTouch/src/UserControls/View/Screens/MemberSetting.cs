/*
 * Lists the current project's members sorted by name, read again each time the control is loaded.
 * With no injected data or no current project, the list is emptied.
 */
using System.Linq;
using System.Windows.Controls;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View.Screens
{
    /// <summary>
    /// The members of the current project.
    /// </summary>
    public class MemberSetting : ScrumUserControl
    {
        private readonly ListBox _members = new ListBox { DisplayMemberPath = "Name" };

        public MemberSetting()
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
