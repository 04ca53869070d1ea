/*
 * Event data for a change to a domain element, carrying the element and the changed property name.
 * Its match checks report false whenever the element is null or disposed, and
 * ContainsPropertyNames works through the overridable ContainsPropertyName.
 */
using ScrumTable.Common;

namespace ScrumTable.BL.DM.DataManagement
{
	public class DomainChangedEventArgs : global::System.ComponentModel.PropertyChangedEventArgs
	{
		public DomainBase ChangedElement { get; private set; }

		public bool IsValidChangedElement
		{
			get { return ChangedElement != null && ((IDisposableObject)ChangedElement).IsDisposed == false; }
		}

		protected internal DomainChangedEventArgs(DomainBase element, string property)
			: base(property)
		{
			ChangedElement = element;
		}

		/// <summary>
		/// Leaves ChangedElement null, so the base checks all return false unless a subclass
		/// overrides them.
		/// </summary>
		protected DomainChangedEventArgs(string property)
			: base(property)
		{ }

		public virtual bool ContainsPropertyName(string propertyName)
		{
			return IsValidChangedElement && (propertyName == PropertyName);
		}

		public virtual bool ContainsElementId(string propertyId, bool checkParentId = false)
		{
			if (IsValidChangedElement)
				return checkParentId == false ? ChangedElement.Id == propertyId : ChangedElement.Parent.Id == propertyId;

			return false;
		}

		public virtual bool ContainsType<T>(bool checkParentType = false) where T : class
		{
			if (IsValidChangedElement)
				return checkParentType == false ? ChangedElement.GetType() == typeof(T) : ChangedElement.Parent.GetType() == typeof(T);

			return false;
		}

		public bool ContainsPropertyNames(params string[] propertyName)
		{
			// Stops at the first match; an empty argument list gives false.
			foreach (var elem in propertyName)
			{
				if (ContainsPropertyName(elem))
					return true;
			}
			return false;
		}
	}
}
