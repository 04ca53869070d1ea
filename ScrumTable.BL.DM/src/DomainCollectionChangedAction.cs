namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Describes the action that changed a collection.
  /// </summary>
  public enum DomainCollectionChangedAction
  {
    /// <summary>
    /// None is the first member and therefore the default value of this enum.
    /// </summary>
    None,
    Add,
    Remove,
    Move,
    Reset
  }
}
