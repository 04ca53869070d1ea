namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Represents a handler for the changed event of a domain collection.
  /// </summary>
  public delegate void DomainCollectionChangedEventHandler(
    object sender, DomainCollectionChangedEventArgs e);
}
