using System.Collections.Generic;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// A <see cref="DomainChangingEventArgs"/> that contains one or more child
  /// <see cref="DomainChangingEventArgs"/>s.
  /// </summary>
  public class MultipleDomainChangingEventArgs : DomainChangingEventArgs
  {
    /// <summary>
    /// Gets the collection of single <see cref="DomainChangingEventArgs"/>s that make 
    /// up this instance.
    /// </summary>
    /// <value>The children.</value>
    public IEnumerable<DomainChangingEventArgs> Children
    {
      get { return this._children; }
    }

    /// <summary>
    /// Gets the number of <see cref="DomainChangingEventArgs"/>s contained.
    /// </summary>
    /// <value>The event count.</value>
    public int EventCount
    {
      get { return this._children.Count; }
    }
    
    /// <summary>
    /// Readonly and created with the instance, so Children and EventCount never see a null list.
    /// </summary>
    private readonly IList<DomainChangingEventArgs> _children = 
      new List<DomainChangingEventArgs>();

    /// <summary>
    /// Initializes a new instance of the <see cref="MultipleDomainChangingEventArgs"/> class.
    /// </summary>
    protected internal MultipleDomainChangingEventArgs() : 
      base(string.Empty)
    {}

    /// <summary>
    /// Adds the specified single <see cref="DomainChangingEventArgs"/> to this
    /// multiple instance
    /// </summary>
    /// <param name="toAdd">Instance to add.</param>
    internal void Add(DomainChangingEventArgs toAdd)
    {
      // Null children are dropped silently, so EventCount counts only real child events.
      if (toAdd != null)
      {
        this._children.Add(toAdd);
      }
    }
  }
}
