using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.WinTouch.UserControls.View.Screens;
using ScrumTable.UI.ViewModel.Controller;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The members of the current project's team, opened as a tool on the table. A member chosen
    /// here who can log in becomes the user the data source is worked with; the save screen saves
    /// the changes made so far first.
    /// </summary>
    public class TeamMemberSelector : MemberSetting
    {
        public TeamMemberSelector()
        {
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((sender, e) =>
            {
                var member = (e.AddedItems.Count == 0) ? null : e.AddedItems[0] as Member;
                if (member != null && member.CanLogIn)
                {
                    ((IRunTaskWithGuiSupplie)Application.Current.MainWindow).ChangeUser(state => { }, member);
                }
            }));
        }
    }
}
