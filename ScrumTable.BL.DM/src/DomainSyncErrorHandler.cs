namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Represents a handler for synchronization errors.
  /// </summary>
  public delegate void DomainSyncErrorHandler(object sender, DomainSyncErrorArgs e);
}
