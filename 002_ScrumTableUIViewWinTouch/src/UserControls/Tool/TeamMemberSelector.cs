using ScrumTable.UI.View.WinTouch.UserControls.View.Screens;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The members of the current project's team, opened as a tool on the table.
    /// </summary>
    public class TeamMemberSelector : MemberSetting
    {
    }
}
