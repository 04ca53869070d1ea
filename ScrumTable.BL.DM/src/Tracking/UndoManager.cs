using System;
using System.Collections.Generic;
using System.ComponentModel;
using ScrumTable.BL.DM.DataManagement.Logging;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.Common.Logging;

namespace ScrumTable.BL.DM.DataManagement.Tracking
{
	/// <summary>Allows the saving and handling of undo and redo actions on the data contained in the domain objects present in an IDomainContext instance.
	/// An instance to this class can be obtained from <see cref="IDomainContext.UndoManager"/>.</summary>
	public class UndoManager : UndoMultipleTrackingBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Used both as the default Limit and as the initial capacity of both stacks.
		/// </summary>
		private const int InitialLimit = 50;
		private const string EvtKeyPropertyChanged = "PropertyChanged";

		#region Properties

		/// <summary>Gets or sets the number of undos that are stored. When the limit is reached, the oldest undo is discarded.
		/// Note that the value has to be between 0 and 1024, as the memory costs for more undos could become too expensive.</summary>
		public int Limit
		{
			get { return _limit; }
			set
			{
				// Values outside 0 to 1024 are rejected before anything changes. Lowering the
				// limit does not trim the stack now; only the next added edit drops entries.
				PreCondition.AssertInRange(0, 1024, value, "value");
				_limit = value;
				OnPropertyChanged(new PropertyChangedEventArgs("Limit"));
			}
		}
		/// <summary>Returns true, if undo can be called at the moment. This is the case when at least one command to be undone is in the queue. </summary>
		public bool CanUndo
		{
			get { return HasEntries(_undoEntries.Count); }
		}
		/// <summary>Returns true, if redo can be called at the moment. This is the case when at least one command to be redone is in the queue. </summary>
		public bool CanRedo
		{
			get { return HasEntries(_redoEntries.Count); }
		}
		/// <summary>Returns a list of IUndoEdits that represent the current undo stack.</summary>
		public ICollection<IUndoEdit> UndoStack
		{
			get { return _undoEntries.Convert<IUndoEdit>(); }
		}
		/// <summary>Returns a list of IUndoEdits that represent the current redo stack.</summary>
		public ICollection<IUndoEdit> RedoStack
		{
			get { return _redoEntries.Convert<IUndoEdit>(); }
		}
		#endregion

		#region Constructor

		internal UndoManager(IDomainContext context)
		{
			PreCondition.AssertNotNull(context, "context");
			_context = context;
		}
		#endregion

		#region Methods

		/// <summary>Remove all undos and redos from the queue.</summary>
		public void DiscardAllEdits()
		{
			WatchForUndoRedoChange(() =>
			                       	{
			                       		_undoEntries.Clear();
			                       		_redoEntries.Clear();
			                       	});
		}
		/// <summary>Performs redo on the first available command in the queue. If no command is present no action is taken.</summary>
		public void Redo()
		{
			if (!CanRedo)
				return;

			// Logged only when there is something to redo.
			Logger<ActionLogger>.InfoFormat(Resources.LogActUndoMngrRedo);
			WatchForUndoRedoChange(() =>
			                       	{
			                       		// The command returns to the undo stack only if CallRedo
			                       		// completes; if it throws, WatchForUndoRedoChange clears
			                       		// both stacks.
			                       		IUndoEditCommand current = _redoEntries.Pop();
			                       		current.CallRedo();
			                       		_undoEntries.Push(current);
			                       	});
		}
		/// <summary>Performs undo on the first available command in the queue. If no commands are present no action is taken.</summary>
		public void Undo()
		{
			if (!CanUndo)
				return;

			Logger<ActionLogger>.InfoFormat(Resources.LogActUndoMngrUndo);
			WatchForUndoRedoChange(() =>
			                       	{
			                       		IUndoEditCommand current = _undoEntries.Pop();
			                       		current.CallUndo();
			                       		_redoEntries.Push(current);
			                       	});
		}
		internal override void AddEdit(IUndoEditCommand editCommand)
		{
			PreCondition.AssertNotNull(editCommand, "editCommand");
			// Every command gets the manager's context before it is stored, so undo and redo can
			// resolve objects through it later.
			editCommand.Context = _context;
			base.AddEdit(editCommand);
		}
		internal override void AddEditToCurrent(IUndoEditCommand editCommand)
		{
			WatchForUndoRedoChange(() =>
			                       	{
			                       		// At the limit the oldest entry is dropped before pushing,
			                       		// so the count stays at Limit. A new edit always clears
			                       		// redo history.
			                       		if (_undoEntries.Count == Limit)
			                       			ResizeStack(_undoEntries, 1);
			                       		_redoEntries.Clear();
			                       		_undoEntries.Push(editCommand);
			                       	});
		}

		protected override UndoMultipleTrackingCommandBase CreateMultipleTrackingCommand(string actionName, Action doBeforeUndoRedo, Action doAfterUndoRedo)
		{
			return new EditCommands.MultipleTrackingUndoCommand(actionName, doBeforeUndoRedo, doAfterUndoRedo);
		}

		/// <summary>
		/// Stack.CopyTo writes the top first, so the oldest entries sit at the end of the array.
		/// Pushing back from index Length-1-numCutOff toward 0 skips the last numCutOff entries,
		/// the oldest ones, and restores the original order. Null slots appear when the stack holds
		/// fewer than Limit items.
		/// </summary>
		void ResizeStack(Stack<IUndoEditCommand> toResize, int numCutOff)
		{
			IUndoEditCommand[] array = new IUndoEditCommand[Limit];
			toResize.CopyTo(array, 0);
			toResize.Clear();

			for (int i = array.Length - 1 - numCutOff; i >= 0; i--)
			{
				IUndoEditCommand undo = array[i];
				if (undo != null)
					toResize.Push(undo);
			}
		}
		/// <summary>
		/// The counts are captured before the action so change events fire only for what changed.
		/// At the limit an add swaps entries without changing the count, so the stack events are
		/// raised anyway.
		/// </summary>
		void WatchForUndoRedoChange(Action toExecute)
		{
			int undoCount = _undoEntries.Count;
			int redoCount = _redoEntries.Count;
			var isLimitReached = undoCount == Limit;

			try
			{
				toExecute();
			}
			catch (Exception ex)
			{
				// A failing command can leave the data out of step with the history, so all undo
				// and redo entries are thrown away rather than kept.
				Logger<UndoManager>.Error(Resources.ExcUndoRedoMngrExecute, ex);
				_undoEntries.Clear();
				_redoEntries.Clear();
			}

			if (undoCount != _undoEntries.Count || isLimitReached)
				OnPropertyChanged(new PropertyChangedEventArgs("UndoStack"));
			if (redoCount != _redoEntries.Count || isLimitReached)
				OnPropertyChanged(new PropertyChangedEventArgs("RedoStack"));

			// CanUndo and CanRedo are raised only when they move between empty and non-empty.
			if (HasEntries(undoCount) != CanUndo)
				OnPropertyChanged(new PropertyChangedEventArgs("CanUndo"));
			if (HasEntries(redoCount) != CanRedo)
				OnPropertyChanged(new PropertyChangedEventArgs("CanRedo"));
		}
		bool HasEntries(int count)
		{
			return count > 0;
		}
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			_events.Fire(EvtKeyPropertyChanged, this, eventArgs);
		}
		#endregion
		#region Private fields

		readonly DelegateHandlerCollection<PropertyChangedEventHandler> _events = new DelegateHandlerCollection<PropertyChangedEventHandler>();
		private readonly IDomainContext _context;
		/// <summary>
		/// Capacity is only an initial allocation; the limit is enforced in AddEditToCurrent.
		/// </summary>
		readonly Stack<IUndoEditCommand> _undoEntries = new Stack<IUndoEditCommand>(InitialLimit);
		readonly Stack<IUndoEditCommand> _redoEntries = new Stack<IUndoEditCommand>(InitialLimit);
		private int _limit = InitialLimit;
		#endregion
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { _events.Add(EvtKeyPropertyChanged, value); }
			remove { _events.Remove(EvtKeyPropertyChanged, value); }
		}
		#endregion
	}
}
