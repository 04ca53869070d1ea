using System.ComponentModel;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Event handler argument containing information about a property that is about to be changed in a given DomainBase element.
    /// </summary>
    public class DomainChangingEventArgs : PropertyChangingEventArgs
    {
        #region Properties

        /// <summary> the <see cref="DomainBase"/> element that changed</summary>
        public DomainBase ChangedElement { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The element may be null with the protected constructor, which sets only the property
        /// name.
        /// </summary>
        protected internal DomainChangingEventArgs(DomainBase element, string property)
            : base(property)
        {
            ChangedElement = element;
        }
        protected DomainChangingEventArgs(string property) : base(property)
        { }

        #endregion
    }
}
