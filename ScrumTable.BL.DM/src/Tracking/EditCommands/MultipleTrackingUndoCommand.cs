/*
 * Groups several undo commands into one entry. Children are undone newest first and redone oldest
 * first, and optional callbacks run before and after either pass. As children are added, it
 * tallies element names and causes, counting the leaf commands of nested groups, and these tallies
 * decide the Cause and ElementName text.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Text;

namespace ScrumTable.BL.DM.DataManagement.Tracking.EditCommands
{
	/// <summary>Command allowing multiple commands to be combined to a single command.</summary>
	internal class MultipleTrackingUndoCommand : UndoMultipleTrackingCommandBase
	{
		#region Properties

		public override string Cause
		{
			get
			{
				// With at most one distinct element name, the distinct causes are joined with ";
				// ", for example "Estimate; RemainingWork". With two or more element names, the
				// result is the number of distinct names as text, such as "3".
				if (_childElementNames.Count <= 1 && (_childActionCauses.Keys.Count != 1 || _childElementNames.Count <= 1))
					return StringUtil.Join(_childActionCauses.Keys, "; ");
				else
					return _childElementNames.Keys.Count.ToString();
			}
		}
		public override UndoEditType Type
		{
			get { return UndoEditType.Multiple; }
		}
		public override IDomainContext Context { get; set; }
		/// <summary>Returns the element name. If there is only one child with an element name than that name is returned.
		/// Otherwise a default name is used.</summary>
		public override string ElementName
		{
			get
			{
				// A single distinct element name means every leaf edited the same element, so the
				// first child's name stands for all of them. Otherwise the action name given at
				// construction is used, and with no children the result is null.
				if (HasSubEdits)
					if (_childElementNames.Count <= 1)
						return _childActions[0].ElementName;
					else
						return _elementName;
				return null;
			}
		}
		internal override bool HasSubEdits
		{
			get { return _childActions.Count > 0; }
		}
		#endregion

		#region Constructor

		internal MultipleTrackingUndoCommand(string actionName, Action doBeforeUndoRedo, Action doAfterUndoRedo)
		{
			_elementName = actionName;
			_doBeforeUndoRedo = doBeforeUndoRedo;
			_doAfterUndoRedo = doAfterUndoRedo;
		}

		#endregion

		#region IUndoEditCommand Members

		public override void CallUndo()
		{
			if (_doBeforeUndoRedo != null)
				_doBeforeUndoRedo();
			// The reverse order makes later edits roll back before the earlier edits they were
			// made on top of.
			_childActions.ForEachReverse(action => action.CallUndo());
			if (_doAfterUndoRedo != null)
				_doAfterUndoRedo();
		}
		public override void CallRedo()
		{
			if (_doBeforeUndoRedo != null)
				_doBeforeUndoRedo();
			_childActions.ForEach(action => action.CallRedo());
			if (_doAfterUndoRedo != null)
				_doAfterUndoRedo();
		}

		#endregion

		#region UndoMultipleTrackingCommandBase Members

		internal override void AddEditToCurrent(IUndoEditCommand editCommand)
		{
			_childActions.Add(editCommand);
			// Null names and causes are replaced before counting, and a missing cause falls back
			// to the command's Type name.
			SetElementCounts(editCommand, editCommand.ElementName ?? String.Empty, editCommand.Cause ?? editCommand.Type.ToString(), _childElementNames, _childActionCauses);
		}

		#endregion

		#region Methods

		void SetElementCounts(IUndoEditCommand editCommand, string element, string cause,
			Dictionary<string, int> childElementNames, Dictionary<string, int> childActionCauses)
		{
			var multiCommand = editCommand as MultipleTrackingUndoCommand;
			if (multiCommand != null)
			{
				// A nested group is not counted itself. Its children are counted into the
				// dictionaries passed down, which are this outer instance's tallies.
				foreach (var childCommand in multiCommand._childActions)
					multiCommand.SetElementCounts(childCommand, childCommand.ElementName, childCommand.Cause, childElementNames, childActionCauses);
			}
			else
			{
				CountElement(element, childElementNames);
				CountElement(cause, childActionCauses);
			}
		}
		void CountElement(string element, Dictionary<string, int> childDictionary)
		{
			// For example, two edits on element "Story A" leave {"Story A": 2}, which is still one
			// distinct name.
			if (!childDictionary.ContainsKey(element))
				childDictionary[element] = 1;
			else
				childDictionary[element] = childDictionary[element] + 1;
		}

		#endregion
		
		#region UndoMultipleTrackingCommandBase Members

		protected override UndoMultipleTrackingCommandBase CreateMultipleTrackingCommand(string actionName, Action doBeforeUndoRedo, Action doAfterUndoRedo)
		{
			return new MultipleTrackingUndoCommand(actionName, doBeforeUndoRedo, doAfterUndoRedo);
		}
		#endregion
		#region Private fields

		private readonly List<IUndoEditCommand> _childActions = new List<IUndoEditCommand>();
		private readonly Dictionary<string, int> _childActionCauses = new Dictionary<string, int>();
		private readonly Dictionary<string, int> _childElementNames = new Dictionary<string, int>();
		private readonly Action _doBeforeUndoRedo;
		private readonly Action _doAfterUndoRedo;
		private readonly string _elementName;
		#endregion
	}
}
