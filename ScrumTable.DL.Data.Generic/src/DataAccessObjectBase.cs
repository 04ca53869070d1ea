/*
 * Abstract base for data access objects bound to one GenericDataContextBase. Subclasses supply
 * lookup, insert, listing and move; the base turns GetAll and GetById into callback overloads that
 * run synchronously and call the callback before returning. Delete, Clear and the two-argument
 * Update do nothing. Change notifications go through a FastSmartWeakEvent raised by
 * OnDataAccessObjectChanged. Protected helpers open DataAccessSection scopes on the shared context
 * and gather non-empty levels for a subclass's full GetAll.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.DL.Data.Generic
{
    internal abstract class DataAccessObjectBase : DisposeBase, IDataAccessObject
    {
        #region fields
        /// <summary>
        /// Backs DataAccessObjectChanged; the add and remove accessors route through this list
        /// instead of a plain delegate field.
        /// </summary>
        private readonly FastSmartWeakEvent<DataAccessObjectChangedEventHandler> _changedEvents = new FastSmartWeakEvent<DataAccessObjectChangedEventHandler>();

        private readonly GenericDataContextBase _context;
        #endregion fields

        #region properties
        internal GenericDataContextBase Context
        {
            get { return _context; }
        }
        #endregion properties

        #region con-/destructors
        /// <summary>
        /// The context is required because data access sections and the object wrappers built by
        /// subclasses reach the schema through it.
        /// </summary>
        internal DataAccessObjectBase(GenericDataContextBase context)
        {
            PreCondition.AssertNotNull(context, "context");

            _context = context;
        }
        #endregion con-/destructors

        #region methods
        /// <summary>
        /// Unsupported.
        /// </summary>
        /// <param name="parentIdChain">ID-chain of the parent.</param>
        /// <param name="toDelete">Item to delete</param>
        public bool Delete(ValueChain<string> parentIdChain, IDataObject toDelete)
        {
            // Returning false tells the caller that nothing was deleted.
            return false;
        }
        /// <summary>
        /// Unsupported.
        /// </summary>
        /// <param name="parentIdChain">ID-chain of the parent.</param>
        public void Delete(ValueChain<string> parentIdChain)
        {
        }
        /// <summary>
        /// Unsupported.
        /// </summary>
        public void Clear()
        {
        }
        /// <summary>
        /// Unsupported.
        /// </summary>
        /// <param name="parentIdChain">ID-chain of the parent.</param>
        /// <param name="toUpdate">Item to update</param>
        public void Update(ValueChain<string> parentIdChain, IDataObject toUpdate)
        {
        }
        /// <summary>
        /// Despite the AsyncCallback type, this runs on the calling thread: the abstract GetAll
        /// result is wrapped in a DataResult and handed to the callback at once, and exceptions
        /// reach the caller, not the callback.
        /// </summary>
        public void GetAll(ValueChain<string> parentIdChain, AsyncCallback callback)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
            PreCondition.AssertNotNull(callback, "callback");

            callback(new DataResult<ICollection<IDataObject>>(GetAll(parentIdChain)));
        }
        /// <summary>
        /// Only the callback is checked; parentIdChain and id go to the abstract GetById unchecked,
        /// so each subclass decides how null input behaves.
        /// </summary>
        public void GetById(ValueChain<string> parentIdChain, string id, AsyncCallback callback)
        {
            PreCondition.AssertNotNull(callback, "callback");

            callback(new DataResult<IDataObject>(GetById(parentIdChain, id)));
        }
        #endregion methods

        #region protected methods
        /// <summary>
        /// Returns a data access section which can be used with the using-statement.
        /// </summary>
        /// <returns>Data access section</returns>
        protected DataAccessSection EnterDataAccessSection()
        {
            DataAccessSection result = null;

            try
            {
                // Passes null as the value chain; the overload below passes the caller's chain
                // instead.
                result = new DataAccessSection(_context, null);
            }
            catch
            {
                if (result != null) result.Dispose();

                throw;
            }

            return result;
        }
        /// <summary>
        /// Returns a data access section which can be used with the using-statement.
        /// </summary>
        /// <param name="parentValueChain">Current value chain.</param>
        /// <returns>Data access section</returns>
        protected DataAccessSection EnterDataAccessSection(ValueChain<string> parentValueChain)
        {
            DataAccessSection result = null;

            try
            {
                // Same as the parameterless overload except that the section is scoped to the
                // given parent chain.
                result = new DataAccessSection(_context, parentValueChain);
            }
            catch
            {
                if (result != null) result.Dispose();

                throw;
            }

            return result;
        }
        /// <summary>
        /// Builds the chain from parentIds in order, so FillLevel(all, "a", "b") queries the level
        /// under chain (a, b). An empty result adds no key, and a non-empty one replaces any entry
        /// already stored for that chain.
        /// </summary>
        protected void FillLevel(IDictionary<ValueChain<string>, ICollection<IDataObject>> all, params string[] parentIds)
        {
            ValueChain<string> parentIdChain = new ValueChain<string>(parentIds);
            ICollection<IDataObject> levelData = GetAll(parentIdChain);
            if (! levelData.IsEmpty())
            {
                all[parentIdChain] = levelData;
            }
        }
        #endregion #region protected methods

        #region public methods
        /// <summary>
        /// Occurs when an IDataObject was deleted or added or when the associated data changed.
        /// </summary>
        public event DataAccessObjectChangedEventHandler DataAccessObjectChanged
        {
            // Subscribers are added to and removed from the weak event list, never stored on this
            // object directly.
            add { _changedEvents.Add(value); }
            remove { _changedEvents.Remove(value); }
        }
        public abstract IDataObject GetById(ValueChain<string> parentIdChain, string id);
        public abstract IDataObject Insert(ValueChain<string> parentIdChain);
        public abstract ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain);
        public abstract void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain);

        /// <summary>
        /// Returns every level of data keyed by its parent chain; FillLevel is the helper for
        /// building this.
        /// </summary>
        public abstract IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll();
        #endregion public methods

        #region internal methods
        /// <summary>
        /// Empty lifecycle hooks; subclasses override only the ones they need.
        /// </summary>
        internal virtual void OnConnected() {}
        internal virtual void OnDisconnected() {}
        internal virtual void OnInitialized() { }
        #endregion internal methods

        #region protected methods
        /// <summary>
        /// Raises an <see cref="EventHandler"/> for the <see cref="DataAccessObjectChanged"/> event.
        /// </summary>
        /// <param name="args"></param>
        protected void OnDataAccessObjectChanged(DataAccessObjectChangedEventArgs args)
        {
            // Raises with this object as sender to every subscriber still registered.
            _changedEvents.Raise(this, args);
        }
        #endregion protected methods
    }
}
