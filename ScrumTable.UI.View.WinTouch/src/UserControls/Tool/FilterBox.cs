/*
 * Lists the current project's members by name as check boxes, each ticked unless the member's name
 * is among the current login account's hidden members. Ticking or unticking a box passes the name
 * to SetMemberHidden at once. The list is cleared and rebuilt from scratch each time the control
 * is loaded.
 */
using System.Linq;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel.Data;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// Chooses whose items the boards show: the items of an unticked member are hidden for the
    /// current account.
    /// </summary>
    public class FilterBox : ScrumUserControl
    {
        private readonly StackPanel _members = new StackPanel();

        public FilterBox()
        {
            Content = new ScrollViewer { Content = _members };
            Loaded += (sender, e) => Show();
        }

        [Dependency]
        public ScrumViewModelData ScrumData { get; set; }

        private void Show()
        {
            _members.Children.Clear();
            if (ScrumData == null || ScrumData.CurrentProject == null || ScrumData.AccountManager.CurrentLoginAccount == null)
            {
                return;
            }
            var hidden = ScrumData.AccountManager.CurrentLoginAccount.HiddenMembers;
            foreach (Member member in ScrumData.CurrentProject.Members.OrderBy(member => member.Name))
            {
                // The name is read once here, so the handlers hide or show the name the box was
                // made with.
                string name = member.Name;
                var box = new SurfaceCheckBox { Content = name, IsChecked = !hidden.Contains(name) };
                box.Checked += (sender, e) => ScrumData.SetMemberHidden(name, false);
                box.Unchecked += (sender, e) => ScrumData.SetMemberHidden(name, true);
                _members.Children.Add(box);
            }
        }
    }
}
