namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// The reason for a synchronization error.
  /// </summary>
  public enum DomainSyncErrorReason
  {
    /// <summary>
    /// Unknown is the default value when no specific reason is set.
    /// </summary>
    Unknown,
    Empty,
    NotEmpty,
    TooLong
  }
}
