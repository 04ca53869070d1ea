using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.BL.DM.DataManagement.Logging;
using ScrumTable.BL.DM.DataManagement.Tracking.EditCommands;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Represents a collection of <see cref="DomainBase"/>.
    /// </summary>
    public class DomainCollection<T> : DisposeBase, System.Collections.Generic.ICollection<T>, IDomainCollection where T : DomainBase, new()
    {
        #region String Constants

        /// <summary>
        /// Key under which CollectionChanged handlers are stored in the handler collection.
        /// </summary>
        private const string EvtKeyChanged = "OnKeyChanged";

        #endregion

        #region Fields

        private readonly bool _isReadOnly;

        /// <summary>
        /// Null means not loaded yet; reading DataStorage then loads it synchronously.
        /// </summary>
        private Dictionary<string, T> _dataStorage;

        /// <summary>
        /// Holder of the event handlers.
        /// </summary>
        private readonly DelegateHandlerCollection<DomainCollectionChangedEventHandler> _events = new DelegateHandlerCollection<DomainCollectionChangedEventHandler>();

        private IDomainContext _context;

        private DomainBase _parent;

        /// <summary>
        /// State flags for updating collection data.
        /// </summary>
        [Flags]
        private enum UpdateState
        {
            None = 0,
            CallbackPending = 1,
            RefreshPending = 2
        }

        /// <summary>
        /// Keeps a second load from starting while a refresh or an asynchronous callback is still
        /// under way.
        /// </summary>
        private UpdateState _updateState;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the element with the specified id.
        /// </summary>
        /// <value></value>
        public T this[string id]
        {
            get
            {
                // An id not in the cache is looked up in the data store under this collection's
                // parent and cached once found.
                if (!DataStorage.ContainsKey(id))
                {
                    var data = Data.GetById(ParentIds, id);
                    if (data == null)
                    {
                        // Unlike TryGetById, a missing id throws instead of returning null.
                        throw new ArgumentException(Resources.ExcDmnColElementIdNotFound);
                    }
                    DataStorage[id] = CreateInstance<T>(_context, data, _parent);
                }
                return DataStorage[id];
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <returns>The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</returns>
        public int Count
        {
            get { return DataStorage.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.</returns>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
        }

        /// <inheritdoc />
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <inheritdoc />
        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the context, this domain belongs to.
        /// </summary>
        /// <value>The context.</value>
        public IDomainContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
        public Type ItemType
        {
            get { return typeof (T); }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the context, this domain belongs to.
        /// </summary>
        /// <value>The context.</value>
        internal DomainContext ContextInternal
        {
            get { return (DomainContext) _context; }
        }

        /// <summary>
        /// Gets the data access object.
        /// </summary>
        protected IDataAccessObject Data { get; private set; }

        private Dictionary<string, T> DataStorage
        {
            get
            {
                // Throws once the collection has been disposed, which guards every member that
                // reads the cache.
                EnsureNotDisposed();
                if (_dataStorage == null)
                {
                    LoadData(false);
                }
                return _dataStorage;
            }
        }

        private ValueChain<string> ParentIds
        {
            // A collection without a parent uses an empty chain, and so queries the top level of
            // the store.
            get { return _parent != null ? _parent.IdChain : new ValueChain<string>(); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainCollection&lt;T&gt;"/> class with the given
        /// data storage and inner element storage.
        /// </summary>
        /// <remarks>
        /// The given storage only should be named <c>elements</c> since these are the data container for children.
        /// </remarks>
        /// <param name="isReadOnly">flag.</param>
        /// <param name="context">The context this domain belongs to.</param>
        /// <param name="parent">   The parent element, which has created the collection.</param>
        /// <param name="data">   The data storage accessor.</param>
        protected internal DomainCollection(bool isReadOnly, IDomainContext context, DomainBase parent, IDataAccessObject data)
        {
            PreCondition.AssertNotNull(data, "data");

            Data = data;
            // Data store changes are mirrored into this collection; the handler is removed again
            // on dispose.
            Data.DataAccessObjectChanged += OnDataAccessObjectChanged;

            _isReadOnly = isReadOnly;
            _context = context;
            _parent = parent;
        }
        #endregion

        #region IDomainCollection explicit implementation

        /// <inheritdoc />
        DomainBase IDomainCollection.TryGetById(string id)
        {
            return TryGetById(id);
        }

        #endregion

        #region Inherited methods from Object

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), ParentIds.Chain);
        }

        #endregion

        #region Methods from IEnumerable<T> & IEnumarable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            EnsureNotDisposed();
            // Enumerates in the stored order index, not in dictionary order.
            return DataStorage.Values.OrderBy(domainBase => domainBase.DataObject.OrderIndex).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        #endregion

        #region public methods
        /// <summary>
        /// Refreshes this collection.
        /// </summary>
        public void Refresh(bool loadDeep = false)
        {
            // LoadData disposes the old elements and raises a Reset event if the cache was loaded.
            LoadData(loadDeep);
        }

        /// <summary>
        /// Tries to get element witch given id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The element with given id, or <c>null</c> if the id is not valid.</returns>
        public T TryGetById(string id)
        {
            if (!DataStorage.ContainsKey(id))
            {
                var data = Data.GetById(ParentIds, id);
                if (data == null)
                {
                    return null;
                }
                DataStorage[id] = CreateInstance<T>(_context, data, _parent);
            }
            return DataStorage[id];
        }

        /// <summary>
        /// Tries to find a element witch the specified name
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The element with the specified name, or <c>null</c> if not found.</returns>
        public T TryGetByName(string name)
        {
            // Returns the first match in order-index order when names repeat; null if none
            // matches.
            return this.FirstOrDefault(element => element.Name == name);
        }

        /// <summary>
        /// Adds the new.
        /// </summary>
        /// <returns></returns>
        public T AddNew()
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnCollAddNew, ItemType.Name, ParentIds);

            EnsureNotDisposed();
            if (_isReadOnly)
            {
                throw new NotSupportedException(Resources.ExcDmnColReadOnly);
            }
            // Forces the cache to load before the insert, so the new element cannot be loaded
            // twice and the Add event is raised only once.
            var currentStorage = DataStorage;
            var result = CreateInstance<T>(_context, Data.Insert(ParentIds), _parent);
            AddNew(currentStorage, result);
            return result;
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(T item)
        {
            // The chain is captured before the move so the undo command can put the item back
            // where it was.
            ValueChain<Pair<string, Type>> oldChain = item.TypedIdChain;
            try
            {
                AddInternal(item);
            }
            finally
            {
                // Placed in finally, so the undo entry is recorded even when AddInternal throws.
                _context.UndoManager.AddEdit(new DomainCollectionUndoMoveCommand<T>(item.Name, oldChain, item.TypedIdChain));
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            EnsureNotDisposed();
            if (_isReadOnly)
            {
                throw new NotSupportedException(Resources.ExcDmnColReadOnly);
            }
            // The cache is cleared before the store delete, so the collection is empty even if the
            // delete fails.
            DataStorage.Clear();
            Data.Delete(ParentIds);
            OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Reset, this));
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(T item)
        {
            EnsureNotDisposed();
            if (_isReadOnly)
            {
                throw new NotSupportedException(Resources.ExcDmnColReadOnly);
            }
            return Remove(item, true);
        }

        /// <summary>
        /// Determines whether the specified item is contained.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item is contained; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(T item)
        {
            PreCondition.AssertNotNull(item, "item");
            EnsureNotDisposed();
            return ContainsId(item.Id);
        }

        /// <summary>
        /// Determines whether the collection contains a element witch the id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// <c>true</c> if the specified ID contains; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsId(string id)
        {
            PreCondition.AssertNotNull(id, "id");
            EnsureNotDisposed();
            return DataStorage.ContainsKey(id);
        }


        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            EnsureNotDisposed();
            CopyTo((Array)array, arrayIndex);
        }

        /// <summary>
        /// Copies the elements to a provisioned same witch elements.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="arrayIndex">Start index.</param>
        public void CopyTo(Array array, int arrayIndex)
        {
            PreCondition.AssertNotNull(array, "array");
            // arrayIndex must lie within the array; copying stops at the end of the array instead
            // of overflowing it.
            PreCondition.AssertInRange(-1, array.Length, arrayIndex, "arrayIndex");
            EnsureNotDisposed();
            foreach (T element in this)
            {
                array.SetValue(element, arrayIndex);
                if (++arrayIndex >= array.Length)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Loads data from the database.
        /// </summary>
        /// <param name="deep">All child data to load (deep recursive loading).</param>
        public void LoadData(bool deep)
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnCollLoadDataSync, ItemType.Name, ParentIds, deep);
            EnsureNotDisposed();
            PrepareDataLoad();
            try
            {
                InitDataStorageElements(Data.GetAll(ParentIds));
                if (deep)
                {
                    // A deep load goes through every child now in the cache, so loading is
                    // recursive.
                    foreach (KeyValuePair<string, T> child in _dataStorage)
                    {
                        var childElement = child.Value;
                        childElement.LoadChildData();
                    }
                }
            }
            finally
            {
                // Clearing the state in finally keeps a failed load from blocking any later load.
                _updateState = UpdateState.None;
            }
        }

        /// <summary>
        /// Loads data from the database.
        /// </summary>
        /// <param name="deep">All child data to load (deep recursive loading).</param>
        public void LoadDataAsync(bool deep, AsyncCallback callback)
        {
            PreCondition.AssertNotNull(callback, "callback");
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnCollLoadDataASync, ItemType.Name, ParentIds, deep);
            EnsureNotDisposed();
            PrepareDataLoad();
            // Set after PrepareDataLoad so any load started before the callback returns is
            // rejected.
            _updateState |= UpdateState.CallbackPending;
            var handler = new AsyncCallbackHandler(this, result =>
            {
                // The state is reset before the caller's callback runs, so that callback may start
                // a new load itself.
                _updateState = UpdateState.None;
                callback.Invoke(result);
            });

            if (deep)
            {
                handler.InitDeep();
            }
            else
            {
                handler.InitFlat();
            }
        }

        /// <summary>
        /// Adds the specified item, but assumes that the member already is added to the database.
        /// </summary>
        /// <remarks>This has to be used for internal move of this collection element.</remarks>
        /// <param name="item">The item.</param>
        /// <exception cref="NotSupportedException">this collection is in read only mode.</exception>
        /// <exception cref="InvalidOperationException">this collection is the parent, so this item already exists in this collection.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
        internal void AddInternal(T item)
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnCollMove, ItemType.Name, ParentIds, item.ParentIdChain);
            EnsureNotDisposed();
            if (_isReadOnly)
            {
                throw new NotSupportedException(Resources.ExcDmnColReadOnly);
            }
            // An item already under this parent is rejected, since moving it here would only
            // remove it and add it back.
            if (item.Parent == _parent)
            {
                throw new InvalidOperationException(Resources.ExcDmnColItemExists);
            }
            AddInternal(item, true);
        }

        #endregion

        #region DisposeBase Implementation

        /// <summary>
        /// Releases only managed resources.
        /// </summary>
        /// <remarks>
        /// This method is only called if <see cref="DisposeBase.IsDisposed"/> is <c>false</c> and will set <see cref="DisposeBase.IsDisposed"/> to
        /// <c>true</c> after this method returns. This method has to release all managed resources.
        /// </remarks>
        protected override void ReleaseManagedResources()
        {
            Data.DataAccessObjectChanged -= OnDataAccessObjectChanged;
            // The data store is released before the children are disposed, so events raised during
            // dispose are not handled again.
            Data = null;
            DisposeChildren();
            _dataStorage = null;
            _context = null;
            _parent = null;
        }
        #endregion

        #region Private methods

        private static TItem CreateInstance<TItem>(IDomainContext context, IDataObject dataObject, DomainBase parent) where TItem : DomainBase, new()
        {
            return DomainBase.CreateInstance<TItem>(context, dataObject, parent);
        }

        private void DisposeChildren()
        {
            if (_dataStorage != null)
            {
                EnumerableUtil.ForEach(_dataStorage, childElement =>
                    {
                        var domainBase = childElement.Value;
                        domainBase.Dispose();
                    });
            }
        }

        private void PrepareDataLoad()
        {
            // A running load or refresh makes any overlapping load throw.
            if (_updateState != UpdateState.None)
            {
                throw new InvalidOperationException(Resources.ExcDmnColAsyncCallbackPending);
            }
            // Reloading an already loaded cache counts as a refresh, and listeners then get a
            // Reset event.
            if (_dataStorage != null)
            {
                _updateState |= UpdateState.RefreshPending;
            }
            // Old elements are disposed before the cache is dropped, so no stale instance stays
            // alive.
            DisposeChildren();
            _dataStorage = null;
        }

        private void InitDataStorageElements(ICollection<IDataObject> dataObjects)
        {
            _dataStorage = new Dictionary<string, T>();
            foreach (var dataObject in dataObjects)
            {
                _dataStorage[dataObject.Id] = CreateInstance<T>(_context, dataObject, _parent);
            }
            // A first load raises no event; only a reload announces Reset.
            if ((_updateState & UpdateState.RefreshPending) != 0)
            {
                OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Reset, this));
            }
        }

        /// <summary>
        /// doUpdate is false when the store already holds the move, as in the Insert handler below.
        /// </summary>
        private void AddInternal(T item, bool doUpdate)
        {
            if (doUpdate)
            {
                // The store is updated before the cache, so a failed update leaves the item in its
                // old collection.
                Data.Update(item.ParentIdChain, item.DataObject, ParentIds);
            }
            ((DomainCollection<T>) item.ParentCollection).DataStorage.Remove(item.Id);
            ((DomainCollection<T>) item.ParentCollection).OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Move, item.ParentCollection, item));
            // The item is detached from the old collection and raises Move there before it is
            // given its new parent.
            item.Parent = _parent;
            DataStorage[item.Id] = item;
            OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Add, this, item));
        }

        private void AddNew(Dictionary<string, T> dataStorage, T newElement)
        {
            // Writes into the cache passed in, which AddNew fetched before inserting into the
            // store.
            dataStorage[newElement.Id] = newElement;
            OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Add, this, newElement));
        }

        private bool Remove(T item, bool doUpdate)
        {
            bool result = false;
            // The item leaves the cache even when the store delete fails or is skipped.
            DataStorage.Remove(item.Id);
            if (doUpdate)
            {
                result = Data.Delete(ParentIds, item.DataObject);
            }
            OnChanged(new DomainCollectionChangedEventArgs(DomainCollectionChangedAction.Remove, this, item));
            // Disposed after listeners are notified so they can still read the removed item.
            item.Dispose();
            return result;
        }

        #endregion

        #region Event OnKeyChange

        /// <summary>
        /// Called, when a child of this <see cref="DomainBase"/> has changed.
        /// </summary>
        public event DomainCollectionChangedEventHandler CollectionChanged
        {
            add { _events.Add(EvtKeyChanged, value); }
            remove { _events.Remove(EvtKeyChanged, value); }
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnChanged(DomainCollectionChangedEventArgs args)
        {
            _events.Fire(EvtKeyChanged, this, args);
            ContextInternal.FireCollectionChanged(args);
        }

        private void OnDataAccessObjectChanged(object sender, DataAccessObjectChangedEventArgs e)
        {
            if (!IsDisposed)
            {
                // Handles only changes made directly under this collection's parent.
                if (e.ParentIdChain == ParentIds)
                {
                    switch (e.Action)
                    {
                        case DataAccessObjectChangedAction.Add:
                            // An insert for an id already cached is treated as a move: the cached
                            // item is moved to the collection given by the chain, without writing
                            // to the store.
                            if (ContainsId(e.ItemIdChain.Top))
                            {
                                Context.TryGetCollectionByChain<T>(e.ItemIdChain.ParentChain).AddInternal(this[e.ItemIdChain.Top], false);
                            }
                            else
                            {
                                AddNew(DataStorage, CreateInstance<T>(_context, e.ChangedItem, _parent));
                            }
                            break;
                        case DataAccessObjectChangedAction.Remove:
                            // Deletes for ids not in the cache are ignored; the store is not
                            // touched again.
                            if (ContainsId(e.ItemIdChain.Top))
                            {
                                Remove(this[e.ItemIdChain.Top], false);
                            }
                            break;
                        default:
                            // Any other action, such as an update, throws.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
        #endregion

        #region async callback helper

        /// <summary>
        /// Drives one asynchronous load and calls the caller back exactly once, with either success
        /// or the first error.
        /// </summary>
        private class AsyncCallbackHandler
        {
            private readonly DomainCollection<T> _outer;
            private readonly AsyncCallback _callback;
            private int _loadedElements;
            private bool _abort;

            internal AsyncCallbackHandler(DomainCollection<T> outer, AsyncCallback callback)
            {
                _outer = outer;
                _callback = callback;
            }

            internal void InitDeep()
            {
                // For a deep load, children load only after the flat load has finished; an empty
                // collection completes at once.
                InitFlat(result =>
                    {
                        EnsureContinue(result);
                        CheckLoadedElements(false);
                        LoadDataOnChildren();
                    });
            }

            internal void InitFlat()
            {
                InitFlat(_callback);
            }

            private void InitFlat(AsyncCallback callback)
            {
                _outer.Data.GetAll(_outer.ParentIds, result =>
                    {
                        if (result.IsCompleted)
                        {
                            // A successful load fills the cache, raising Reset if this is a
                            // refresh, before the callback runs.
                            _outer.InitDataStorageElements((result as DataResult<ICollection<IDataObject>>).Data);

                            callback.Invoke(DataResult.Empty);
                        }
                        else
                        {
                            callback.Invoke(new DataResult((result as DataResult<ICollection<IDataObject>>).Error));
                        }
                    });
            }

            private void LoadDataOnChildren()
            {
                if (_abort)
                {
                    return;
                }
                AsyncCallback childResult = null;
                // All children share one callback, and each completed child increases the counter
                // by one.
                foreach (KeyValuePair<string, T> domainBaseChild in _outer.DataStorage)
                {
                    T domainBase = domainBaseChild.Value;
                    if (childResult == null)
                    {
                        childResult = (result =>
                        {
                            EnsureContinue(result);
                            CheckLoadedElements(true);
                        });
                    }
                    domainBase.LoadChildDataAsyncDeep(childResult);
                    // Stops starting further children once one of them has failed.
                    if (_abort)
                    {
                        break;
                    }
                }
            }

            private void CheckLoadedElements(bool enlargeCounter)
            {
                if (_abort)
                {
                    return;
                }
                if (enlargeCounter)
                {
                    ++_loadedElements;
                }
                // Success is reported when the counter reaches the collection size; for example
                // three children report success on the third completion.
                if (_loadedElements == _outer.Count)
                {
                    _callback.Invoke(DataResult.Empty);
                }
            }

            private void EnsureContinue(IAsyncResult result)
            {
                if (!result.IsCompleted && !_abort)
                {
                    // The first error is passed on and the abort flag stops any later success from
                    // being reported.
                    _abort = true;
                    _callback.Invoke(result);
                }
            }
        }
        #endregion
    }
}
