using System.Windows.Data;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The card of the story a bug or task belongs to.
    /// </summary>
    public class UserStoryControl : ScrumItemControl
    {
        public UserStoryControl()
        {
            SetBinding(DataContextProperty, new Binding("Original.Parent"));
        }
    }
}
