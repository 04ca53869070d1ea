/*
 * Records one property change on a domain object as a before state and an after state. Undo and
 * redo find the object again through its typed id chain in Context, import the matching state
 * while raising change notifications for the property, and then save the object.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.BL.DM.DataManagement.Tracking.EditCommands
{
	internal class DomainObjectUndoEditCommand : IUndoEditCommand
	{
		#region Properties

		public string Cause
		{
			get { return _propertyDisplayName; }
		}
		public UndoEditType Type
		{
			get { return UndoEditType.ValueChange; }
		}
		public IDomainContext Context { get; set; }
		public string ElementName { get; private set; }
		#endregion

		#region Constructor

		internal DomainObjectUndoEditCommand(string name, ValueChain<Pair<string, Type>> typedIdChain, IDataObjectState stateBeforeChange, IDataObjectState stateAfterChange, string changedPropertyName, string propertyDisplayName)
		{
			PreCondition.AssertNotNull(typedIdChain, "typedIdChain");
            PreCondition.AssertNotNull(stateBeforeChange, "stateBeforeChange");
            PreCondition.AssertNotNull(stateAfterChange, "stateAfterChange");

			_typedIdChain = typedIdChain;
			_stateBeforeChange = stateBeforeChange;
			_stateAfterChange = stateAfterChange;
			_propertyName = changedPropertyName;
			// Cause falls back to the property name when no display name is given, and a null
			// element name becomes an empty string.
			_propertyDisplayName = propertyDisplayName ?? changedPropertyName;
			ElementName = name ?? String.Empty;
		}
		#endregion

		#region IUndoEditCommand Members

		void IUndoEditCommand.CallUndo()
		{
			PerformCommand(_stateBeforeChange);
		}
		void IUndoEditCommand.CallRedo()
		{
			PerformCommand(_stateAfterChange);
		}

		#endregion
		#region Methods

		private void PerformCommand(IDataObjectState state)
		{
            // Context must be set before undo or redo runs, and UndoManager.AddEdit assigns it.
            // The object is resolved by its chain on each call, so if it can no longer be found
            // the command does nothing.
            var domainObject = Context.TryGetObjectByChain(_typedIdChain);
            if (domainObject == null)
                return;

            domainObject.DataObject.ImportState(state,
                schemaBase => domainObject.FirePropertyChanging(_propertyName),
                schemaBase => domainObject.FirePropertyChanged(_propertyName));
		    domainObject.Save();
		}
		#endregion
		
		#region Fields

		private readonly ValueChain<Pair<string, Type>> _typedIdChain;
		private readonly IDataObjectState _stateBeforeChange;
		private readonly IDataObjectState _stateAfterChange;
		private readonly string _propertyName;
		private readonly string _propertyDisplayName;
		#endregion
	}
}
