using System;
using System.Collections;
using ScrumTable.BL.DM.DataManagement.Tracking;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Defines several methods for all collections of domain items.
  /// </summary>
  internal interface IDomainCollection : ICollection, IDisposable
  {
    /// <summary>
    /// Gets the type of the items in the collection.
    /// </summary>
    Type ItemType { get; }

    /// <summary>
    /// Check whether the collection contains an item with a certain identifier
    /// </summary>
    bool ContainsId(string id);

    /// <summary>
    /// Loads all required data from a <see cref="DomainContext"/>
    /// </summary>
    void LoadData(bool deep);

    /// <summary>
    /// Loads the data from a <see cref="DomainContext"/> asynchronously.
    /// </summary>
    /// <param name="deep">If set to <c>true</c> child collections are also refreshed.</param>
    /// <param name="callback">The callback.</param>
    void LoadDataAsync(bool deep, AsyncCallback callback);

    /// <summary>
    /// Return an element by referencing its identifier, or null if not found
    /// </summary>
    DomainBase TryGetById(string id);
  }
}
