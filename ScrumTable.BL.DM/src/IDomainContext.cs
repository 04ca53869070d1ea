using System;
using System.ComponentModel;
using ScrumTable.BL.DM.DataManagement.Tracking;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Interface for a class defining several methods for a domain context.
  /// </summary>
  public interface IDomainContext : IDisposableObject
  {
    /// <summary>
    /// Event to be called on synchronization errors.
    /// </summary>
    event DomainSyncErrorHandler SyncError;

    /// <summary>
    /// Occurs when the collection with child objects has changed.
    /// </summary>
    event DomainCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// Occurs when the value of a child object is changing.
    /// </summary>
    event PropertyChangingEventHandler ElementChanging;

    /// <summary>
    /// Occurs when the value of a child object changed.
    /// </summary>
    event PropertyChangedEventHandler ElementChanged;

    /// <summary>
    /// Gets a value indicating whether there is an active connection
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets the projects.
    /// </summary>
    /// <value>The projects.</value>
    DomainCollection<Project> Projects { get; }

    /// <summary>
    /// Gets the state of the connection.
    /// </summary>
    /// <value>The state of the connection.</value>
    ConnectionState ConnectionState { get; }

    /// <summary>
    /// Gets the connection information.
    /// </summary>
    /// <value>The connection information.</value>
    ConnectionInformation ConnectionInformation { get; }

    /// <summary>
    /// Gets the undo manager.
    /// </summary>
    /// <value>The undo manager.</value>
    UndoManager UndoManager { get; }

    /// <summary>
    /// Gets information about the opened driver.
    /// </summary>
    /// <value>Information about the driver.</value>
    DomainDriverInformation DriverInfo { get; }
    
    /// <summary>
    /// Connects to the database with a certain set of credentials, and updates the model
    /// in <paramref name="dispatcher"/>
    /// </summary>
    /// <param name="dispatcher">The <see cref="IDataSyncDispatcher"/> used to synchronize with the front end.</param>
    /// <param name="credentials">The credentials.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="dataMoniker">The data moniker.</param>
    void Connect(IDataSyncDispatcher dispatcher, ConnectionInformationManager credentials, AsyncCallback callback, string dataMoniker);

    /// <summary>
    /// Logs in using a different set of credentials.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    /// <param name="callbackEvent">The callback event.</param>
    void ChangeUser(Member credentials, AsyncCallback callbackEvent);

    /// <summary>
    /// Logs in using a different set of credentials.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    void ChangeUser(Member credentials);

    /// <summary>
    /// Disconnects from the data source.
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Attempts to retrieves an object by a chain containing the ID's
    /// of all parent objects.
    /// </summary>
    /// <param name="typedIdChain">A chain of ID's of the parent objects.</param>
    /// <returns>The object found, or null.</returns>
    DomainBase TryGetObjectByChain(ValueChain<Pair<string, Type>> typedIdChain);

    /// <summary>
    /// Attempts to retrieves an object by a chain containing the ID's
    /// of all parent objects.
    /// </summary>
    /// <typeparam name="T">The type requested.</typeparam>
    /// <param name="typedIdChain">A chain of ID's of the parent objects.</param>
    /// <returns>The object found, or null.</returns>
    T TryGetObjectByChain<T>(ValueChain<Pair<string, Type>> typedIdChain) where T : DomainBase, new();

    /// <summary>
    /// Attempts to retrieves a collection by a chain containing the ID's
    /// of all parent objects.
    /// </summary>    
    /// <typeparam name="T">The type requested.</typeparam>
    /// <param name="typedIdChain">A chain of ID's of the parent objects.</param>
    /// <returns>The object found, or null.</returns>
    DomainCollection<T> TryGetCollectionByChain<T>(ValueChain<Pair<string, Type>> typedIdChain) where T : DomainBase, new();

    /// <summary>
    /// Attempts to retrieves a collection by a chain containing the ID's
    /// of all parent objects.
    /// </summary>
    /// <typeparam name="T">The type requested.</typeparam>
    /// <param name="typedIdChain">A chain of ID's of the parent objects.</param>
    /// <returns>The object found, or null.</returns>
    DomainCollection<T> TryGetCollectionByChain<T>(ValueChain<string> typedIdChain) where T : DomainBase, new();

    /// <summary>
    /// Disables the collection changed events.
    /// </summary>
    /// <returns></returns>
    IDisposable DisableCollectionChangedEvents();

    /// <summary>
    /// Disables the element changing events.
    /// </summary>
    /// <returns></returns>
    IDisposable DisableElementChangingEvents();

    /// <summary>
    /// Disables the element changed events.
    /// </summary>
    /// <returns></returns>
    IDisposable DisableElementChangedEvents();
  }
}
