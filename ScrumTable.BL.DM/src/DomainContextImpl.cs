/*
 * Roots the domain model on one data context. The constructor creates the undo manager and driver
 * information and subscribes to the data context's EndUpdate, whose sync errors are attached to
 * the matching objects. Projects is built lazily over the project storage, and objects are found
 * by walking typed or plain id chains from Projects down through each object's child collections.
 * Collection and element events go out through the Fire methods, which stay silent while any
 * Disable scope is open. Disconnect and disposal drop the projects collection, and disposal also
 * unsubscribes and disposes the data context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScrumTable.BL.DM.DataManagement.Logging;
using ScrumTable.BL.DM.DataManagement.Tracking;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// The domain model over a data context: its projects, the undo and redo of edits, and the
    /// events of the changes made to it. The sync errors the data layer gives for saved changes
    /// come back as SyncError events of the objects they belong to.
    /// </summary>
    public class DomainContext : DisposeBase, IDomainContext
    {
        private DomainCollection<Project> _projects;
        /// <summary>
        /// These three are counters of open Disable scopes; the matching event fires only while its
        /// counter is zero.
        /// </summary>
        private int _collectionChangedDisabled;
        private int _elementChangingDisabled;
        private int _elementChangedDisabled;

        /// <summary>
        /// Raised by OnDataEndUpdate once for each sync error whose id chain resolves to a loaded
        /// object.
        /// </summary>
        public event DomainSyncErrorHandler SyncError;

        public event DomainCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangingEventHandler ElementChanging;

        public event PropertyChangedEventHandler ElementChanged;

        internal DomainContext(IDataContext data)
        {
            PreCondition.AssertNotNull(data, "data");

            Data = data;
            UndoManager = new UndoManager(this);
            DriverInfo = new DomainDriverInformation(data.Schema);
            // Removed again in ReleaseManagedResources before the data context is disposed.
            Data.EndUpdate += OnDataEndUpdate;
        }

        public bool IsConnected
        {
            get { return Data.Connection.IsConnected; }
        }

        public ConnectionState ConnectionState
        {
            get { return Data.Connection.ConnectionState; }
        }

        public ConnectionInformation ConnectionInformation
        {
            // Gives null when the connection has no connection manager.
            get { return (Data.Connection.ConnectionManager == null) ? null : Data.Connection.ConnectionManager.Selected; }
        }

        public DomainCollection<Project> Projects
        {
            get
            {
                // ResetProjects sets the field back to null, so the next read builds a fresh
                // collection over the project storage.
                if (_projects == null)
                {
                    _projects = new DomainCollection<Project>(true, this, null, Data.Storage[Schema.ProjectSchema]);
                }
                return _projects;
            }
        }

        public UndoManager UndoManager { get; private set; }

        public DomainDriverInformation DriverInfo { get; private set; }

        internal IDataContext Data { get; private set; }

        internal ScrumTableV1Schema Schema
        {
            get { return Data.Schema; }
        }

        public void Connect(IDataSyncDispatcher dispatcher, ConnectionInformationManager credentials, AsyncCallback callback, string dataMoniker)
        {
            // A null callback fails here, before the dispatcher is set or the connection is
            // touched.
            PreCondition.AssertNotNull(callback, "callback");
            EnsureNotDisposed();

            Logger<ActionLogger>.InfoFormat(Resources.LogDmnCtxConnect);
            Data.DataSyncDispatcher = dispatcher;
            Data.Connection.Connect(credentials, callback, dataMoniker);
        }

        public void ChangeUser(Member credentials, AsyncCallback callbackEvent)
        {
            PreCondition.AssertNotNull(credentials, "credentials");
            Data.Connection.ChangeUser(credentials.DataObject, callbackEvent);
        }

        public void ChangeUser(Member credentials)
        {
            PreCondition.AssertNotNull(credentials, "credentials");
            Data.Connection.ChangeUser(credentials.DataObject);
        }

        public void Disconnect()
        {
            // Projects are disposed and the undo history is emptied before the connection itself
            // is closed.
            ResetProjects();
            UndoManager.DiscardAllEdits();
            Data.Connection.Disconnect();
        }

        public DomainBase TryGetObjectByChain(ValueChain<Pair<string, Type>> typedIdChain)
        {
            PreCondition.AssertNotNull(typedIdChain, "typedIdChain");
            // Each pair of the chain becomes a test for one level: the collection whose item type
            // equals the pair's type and which contains its id. For example, a chain of (p1,
            // Project) then (s7, UserStory) finds p1 in Projects, then s7 in p1's user story
            // collection.
            return TryGetObjectBy(typedIdChain.Select(pair => new Func<IDomainCollection, bool>(collection => collection.ItemType == pair.Right && collection.ContainsId(pair.Left))), typedIdChain.Select(pair => pair.Left));
        }

        public T TryGetObjectByChain<T>(ValueChain<Pair<string, Type>> typedIdChain) where T : DomainBase, new()
        {
            // Gives null both when nothing is found and when the found object is not a T.
            return TryGetObjectByChain(typedIdChain) as T;
        }

        public DomainCollection<T> TryGetCollectionByChain<T>(ValueChain<Pair<string, Type>> typedIdChain) where T : DomainBase, new()
        {
            PreCondition.AssertNotNull(typedIdChain, "typedIdChain");
            // An empty chain stands for the root, so the result is Projects, which the cast turns
            // into null unless T is Project.
            return (typedIdChain.Count == 0) ? Projects as DomainCollection<T> : GetChildCollection<T>(TryGetObjectByChain(typedIdChain));
        }

        /// <summary>
        /// The collection of T objects below the object the given id chain leads to.
        /// </summary>
        public DomainCollection<T> TryGetCollectionByChain<T>(ValueChain<string> idChain) where T : DomainBase, new()
        {
            PreCondition.AssertNotNull(idChain, "idChain");
            return (idChain.Count == 0) ? Projects as DomainCollection<T> : GetChildCollection<T>(TryGetObjectByIdChain(idChain));
        }

        public IDisposable DisableCollectionChangedEvents()
        {
            ++_collectionChangedDisabled;
            // Scopes nest: two open scopes leave the counter at 2, and events resume only when
            // both are disposed.
            return new DisposeAction(() => --_collectionChangedDisabled);
        }

        public IDisposable DisableElementChangingEvents()
        {
            ++_elementChangingDisabled;
            return new DisposeAction(() => --_elementChangingDisabled);
        }

        public IDisposable DisableElementChangedEvents()
        {
            ++_elementChangedDisabled;
            return new DisposeAction(() => --_elementChangedDisabled);
        }

        internal void FireCollectionChanged(DomainCollectionChangedEventArgs args)
        {
            if (_collectionChangedDisabled == 0 && CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        internal void FireElementChanging(DomainChangingEventArgs args)
        {
            if (_elementChangingDisabled == 0 && ElementChanging != null)
            {
                ElementChanging(this, args);
            }
        }

        internal void FireElementChanged(DomainChangedEventArgs args)
        {
            if (_elementChangedDisabled == 0 && ElementChanged != null)
            {
                ElementChanged(this, args);
            }
        }

        /// <summary>
        /// The object the given ids lead to, searched in the child collections at each level.
        /// </summary>
        internal DomainBase TryGetObjectByIdChain(ValueChain<string> idChain)
        {
            // Without types, each level takes the first child collection containing the id. For an
            // iteration, Stories is searched before Bugs, so an id held by both resolves to the
            // story.
            return TryGetObjectBy(idChain.Select(id => new Func<IDomainCollection, bool>(collection => collection.ContainsId(id))), idChain);
        }

        /// <summary>
        /// Releases the projects and the data context (its connection and saving) too.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Unsubscribing first keeps EndUpdate from reaching this context while the data
            // context is disposed.
            Data.EndUpdate -= OnDataEndUpdate;
            ResetProjects();
            Data.Dispose();
        }

        private DomainBase TryGetObjectBy(IEnumerable<Func<IDomainCollection, bool>> levels, IEnumerable<string> ids)
        {
            DomainBase current = null;
            IEnumerable<IDomainCollection> collections = new IDomainCollection[] { Projects };
            // Zip pairs each level test with its id and stops at the shorter sequence; an empty
            // chain leaves current null.
            foreach (var level in levels.Zip(ids, (match, id) => new { match, id }))
            {
                // Returns null as soon as a level has no matching collection.
                IDomainCollection collection = collections.FirstOrDefault(level.match);
                if (collection == null)
                {
                    return null;
                }
                current = collection.TryGetById(level.id);
                // The next level searches only the child collections of the object just found.
                collections = current.ChildCollections.Cast<IDomainCollection>();
            }
            return current;
        }

        private static DomainCollection<T> GetChildCollection<T>(DomainBase parent) where T : DomainBase, new()
        {
            // Gives null for a missing parent, and also when its collection of T is not a
            // DomainCollection<T>.
            return (parent == null) ? null : parent.SearchCollection<T>() as DomainCollection<T>;
        }

        private void ResetProjects()
        {
            if (_projects != null)
            {
                _projects.Dispose();
                _projects = null;
            }
        }

        private void OnDataEndUpdate(object sender, UpdateEndEventArgs args)
        {
            foreach (IDataSyncError error in args.Errors)
            {
                // An error whose chain no longer resolves is skipped without raising SyncError.
                DomainBase errorItem = TryGetObjectByIdChain(error.IdChain);
                if (errorItem == null)
                {
                    continue;
                }
                // Replaces the whole error list of the object. Reasons are converted by their
                // names, so a data-layer reason with no same-named DomainSyncErrorReason makes
                // Enum.Parse throw ArgumentException.
                errorItem.SynchronizationErrors = error.ErrorInfo.Select(info => new DomainSyncErrorInfo
                    {
                        FieldMappedName = info.FieldMappedName,
                        FieldDisplayName = info.FieldDisplayName,
                        FieldErrorReason = (DomainSyncErrorReason)Enum.Parse(typeof(DomainSyncErrorReason), info.FieldErrorReason.ToString()),
                        OriginalValue = info.OriginalValue,
                        Value = info.Value,
                        Error = info.Error
                    }).ToList();
                // Raised after the list is set, so handlers see the new errors on the object.
                if (SyncError != null)
                {
                    SyncError(this, new DomainSyncErrorArgs(errorItem));
                }
            }
        }
    }
}
