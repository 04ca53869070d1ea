using System.Collections.Generic;
using System.Linq;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Provides informations about domain model change events.
    /// </summary>
    public class MultipleDomainChangedEventArgs : DomainChangedEventArgs
    {
        /// <summary>
        /// Gets the children <see cref="IDomainContext"/>s, one <see cref="DataAccessObjectChanged"/> event was triggered.
        /// </summary>
        /// <value>The children.</value>
        public IEnumerable<DomainChangedEventArgs> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Gets the event amount, on which this multiple event persists.
        /// </summary>
        /// <value>The event amount.</value>
        public int EventCount
        {
            // Counts every child added, including those whose changed element is not valid, so it
            // can exceed the number the Contains methods can match.
            get { return _children.Count; }
        }

        /// <summary>
        /// Internal piece of the chain.
        /// </summary>
        private readonly IList<DomainChangedEventArgs> _children = new List<DomainChangedEventArgs>();
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleDomainChangedEventArgs"/> class.
        /// </summary>
        protected internal MultipleDomainChangedEventArgs()
            : base(string.Empty)
        {
        }

        #endregion

        #region override inherited methods of DomainChangedEventArgs.

        /// <inheritdoc />
        public override bool ContainsPropertyName(string propertyName)
        {
            // True when at least one valid child carries the given property name; with no children
            // the result is false.
            return !(Children.FirstOrDefault(prop => prop.IsValidChangedElement && prop.PropertyName == propertyName) == null);
        }

        /// <inheritdoc />
        public override bool ContainsElementId(string propertyId, bool checkParentId = false)
        {
            // With checkParentId the match is made on the parent of the changed element, so every
            // valid child is assumed to have a parent.
            return !(Children.FirstOrDefault(prop => prop.IsValidChangedElement && (checkParentId ? prop.ChangedElement.Parent.Id == propertyId : prop.ChangedElement.Id == propertyId)) == null);
        }

        /// <inheritdoc />
        public override bool ContainsType<T>(bool checkParentType = false)
        {
            // Compares exact runtime types, so an element of a subclass of T does not match.
            return !(Children.FirstOrDefault(prop => prop.IsValidChangedElement && (checkParentType ? prop.ChangedElement.Parent.GetType() == typeof(T) : prop.ChangedElement.GetType() == typeof(T))) == null);
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Adds the specified to add.
        /// </summary>
        /// <param name="toAdd">To add.</param>
        internal void Add(DomainChangedEventArgs toAdd)
        {
            // Null children are dropped silently, so EventCount reflects only the non-null events
            // added.
            if (toAdd != null)
            {
                _children.Add(toAdd);
            }
        }

        #endregion
    }
}
