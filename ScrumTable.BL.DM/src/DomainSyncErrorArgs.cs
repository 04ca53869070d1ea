using System.Collections;
using System.Collections.Generic;
using ScrumTable.BL.DM.DataManagement.Tracking;
using ScrumTable.Common;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Event arguments for a <see cref="DomainSyncErrorHandler"/> containing information about a synchronization error
  /// in an object.
  /// </summary>
  public class DomainSyncErrorArgs : System.EventArgs
  {
    /// <summary>
    /// Gets the item that caused this error.
    /// </summary>
    /// <value>The error item.</value>
    public DomainBase ErrorItem { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the type of error is unknown.
    /// </summary>
    public bool IsUnkown
    {
      // True when the item reports no sync errors; an empty list is taken to mean the cause is
      // unknown.
      get { return this.ErrorInfo.Count == 0; }
    }

    /// <summary>
    /// Gets a list containing error information about the event.
    /// </summary>
    public IList<DomainSyncErrorInfo> ErrorInfo
    {
      // Reads the item's live error list on each access, so the count can change after the event
      // was raised.
      get { return this.ErrorItem.SynchronizationErrors; }
    }
  
    /// <summary>
    /// Initializes a new instance of the <see cref="DomainSyncErrorArgs"/> class.
    /// </summary>
    /// <param name="errorItem">The error item.</param>
    protected internal DomainSyncErrorArgs(DomainBase errorItem)
    {
      // ErrorItem must be set because both IsUnkown and ErrorInfo read through it.
      PreCondition.AssertNotNull(errorItem, "errorItem");
      
      this.ErrorItem = errorItem;
    }
  }
}
