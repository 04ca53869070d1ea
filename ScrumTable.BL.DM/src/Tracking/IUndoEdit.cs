namespace ScrumTable.BL.DM.DataManagement.Tracking
{
  public interface IUndoEdit
  {
    /// <summary>
    /// Cause is the text that describes why this edit was recorded.
    /// </summary>
    string Cause { get; }
    UndoEditType Type { get; }

    /// <summary>
    /// Gets the name of the element.
    /// </summary>
    string ElementName { get; }
  }
}
