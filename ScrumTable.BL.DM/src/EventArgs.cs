/*
 * Carries collection change notifications. A single event names the action, the owning collection
 * and, optionally, the affected item. A composite event with action None bundles several single
 * events so that a batch of changes can be reported as one, and it keeps its children in insertion
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using ScrumTable.Common;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>Allows to obtain information about the collection change and the item that has been added. Is supplied with <see cref="DomainCollection{TBase}.CollectionChanged"/> when the collection is changed.</summary>
    public class DomainCollectionChangedEventArgs : System.EventArgs
    {
        #region Properties

        public DomainCollectionChangedAction Action { get; private set; }
        public ICollection Owner { get; private set; }
        public DomainBase ChangedItem { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Owner is required here, and a null owner fails the precondition before any property is
        /// set. ChangedItem may be null, which is what the two-argument overload passes.
        /// </summary>
        protected internal DomainCollectionChangedEventArgs(DomainCollectionChangedAction action, ICollection owner, DomainBase changedItem)
        {
            PreCondition.AssertNotNull(owner, "owner");

            Action = action;
            Owner = owner;
            ChangedItem = changedItem;
        }
        protected internal DomainCollectionChangedEventArgs(DomainCollectionChangedAction action, ICollection owner)
            : this(action, owner, null)
        { }
        /// <summary>
        /// The composite subclass below uses this constructor with action None, so its Owner and
        /// ChangedItem stay null.
        /// </summary>
        protected DomainCollectionChangedEventArgs(DomainCollectionChangedAction action)
        {
            Action = action;
        }

        #endregion
    }
    public class MultipleDomainCollectionChangedEventArgs : DomainCollectionChangedEventArgs
    {
        #region Fields

        private readonly IList<DomainCollectionChangedEventArgs> _children = new List<DomainCollectionChangedEventArgs>();
        #endregion
        #region Properties

        public IEnumerable<DomainCollectionChangedEventArgs> Children
        {
            get { return _children; }
        }
        public int EventCount
        {
            get { return _children.Count;  }
        }
        #endregion

        #region Constructor

        protected internal MultipleDomainCollectionChangedEventArgs()
            : base(DomainCollectionChangedAction.None)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Null arguments are dropped silently, so EventCount counts only the non-null children
        /// added.
        /// </summary>
        internal void Add(DomainCollectionChangedEventArgs toAdd)
        {
            if (toAdd != null)
                _children.Add(toAdd);
        }
        #endregion
    }
}
