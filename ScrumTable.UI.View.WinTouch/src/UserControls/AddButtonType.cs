namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// What an add button adds; it shows the icon of that kind of item.
    /// </summary>
    public enum AddButtonType
    {
        None,
        Story,
        Task,
        Bug,
        Attachment
    }
}
